/*
 * Caches spreadsheet cell values by range string, with the file path, its last-modified time and a
 * sheet index starting at 1.
 */
using System;
using System.Collections.Generic;

namespace PropertiesManager
{
    public class ExcelCachedData
    {
        public string excelPathString;
        public DateTime excelLastModified;
        public Dictionary<string, string> cachedExcelRangeValues;
        public int sheetIndex = 1;
        public ExcelCachedData()
        {
            cachedExcelRangeValues = new Dictionary<string, string>();
        }
    }
}
