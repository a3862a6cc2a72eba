// Part of the stand-in for Office's Excel interop; see Application.cs.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The workbooks opened through one Application.
    /// </summary>
    public class Workbooks
    {
        private List<Workbook> openWorkbooks = new List<Workbook>();

        /// <summary>
        /// Reads the whole file at once. The other arguments are Excel's open options; a
        /// workbook read here is always read-only, so they are ignored.
        /// </summary>
        public Workbook Open(string fileName, params object[] options)
        {
            Workbook workbook = new Workbook(fileName);
            openWorkbooks.Add(workbook);
            return workbook;
        }

        public void Close()
        {
            openWorkbooks.Clear();
        }
    }
}
