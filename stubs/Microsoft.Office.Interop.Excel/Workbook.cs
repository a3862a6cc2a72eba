// Part of the stand-in for Office's Excel interop; see Application.cs.
using System.Collections.Generic;
using System.IO;
using ExcelDataReader;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The cell values of every sheet of an .xls or .xlsx file, read when it is opened.
    /// </summary>
    public class Workbook
    {
        public Sheets Sheets;

        public Workbook(string fileName)
        {
            List<Worksheet> worksheets = new List<Worksheet>();
            using (FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        for (int column = 0; column < row.Length; column++)
                        {
                            row[column] = reader.GetValue(column);
                        }
                        rows.Add(row);
                    }
                    worksheets.Add(new Worksheet(reader.Name, rows));
                } while (reader.NextResult());
            }
            Sheets = new Sheets(worksheets);
        }
    }
}
