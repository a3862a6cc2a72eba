// Stand-in for Office's Excel interop (Microsoft.Office.Interop.Excel), which needs Excel
// installed. It holds only the members PropertiesManager calls and reads the workbooks itself
// with ExcelDataReader; nothing is ever shown or written.
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The hidden Excel instance: it only keeps the open workbooks.
    /// </summary>
    public class Application
    {
        public bool Visible;
        public Workbooks Workbooks = new Workbooks();

        public Application()
        {
            // .xls files store their text in Windows code pages.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
