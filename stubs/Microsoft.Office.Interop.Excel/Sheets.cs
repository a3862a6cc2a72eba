// Part of the stand-in for Office's Excel interop; see Application.cs.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A workbook's worksheets, numbered from 1 as in Excel.
    /// </summary>
    public class Sheets
    {
        private List<Worksheet> worksheets;

        public Sheets(List<Worksheet> worksheets)
        {
            this.worksheets = worksheets;
        }

        public object this[int index]
        {
            get { return worksheets[index - 1]; }
        }

        public int Count
        {
            get { return worksheets.Count; }
        }
    }
}
