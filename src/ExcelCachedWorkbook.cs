/*
 * Pairs a spreadsheet file path with an open Excel interop Workbook.
 */
using Microsoft.Office.Interop.Excel;
namespace PropertiesManager
{
    public class ExcelCachedWorkbook
    {
        public string excelPathString;
        public Workbook storedWorkBook;
        public ExcelCachedWorkbook()
        {

        }
    }
}
