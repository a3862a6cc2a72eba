// Part of the stand-in for Office's Excel interop; see Application.cs.
using System;
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A rectangle of cells on one worksheet. Enumerating it gives its cells row by row, each a
    /// one-cell Range.
    /// </summary>
    public class Range : IEnumerable
    {
        private Worksheet sheet;
        private int row, rowCount, columnCount;
        public int Column;

        public Range(Worksheet sheet, int row, int column, int rowCount, int columnCount)
        {
            this.sheet = sheet;
            this.row = row;
            this.Column = column;
            this.rowCount = rowCount;
            this.columnCount = columnCount;
        }

        /// <summary>
        /// The cell at row and column, both counted from 1 at this range's top left cell.
        /// </summary>
        public Range this[int row, int column]
        {
            get { return new Range(sheet, this.row + row - 1, Column + column - 1, 1, 1); }
        }

        /// <summary>
        /// One cell gives its value; several give a 1-based object[rows, columns], as Excel does.
        /// </summary>
        public object Value2
        {
            get
            {
                if (rowCount == 1 && columnCount == 1)
                {
                    return sheet.getValue(row, Column);
                }
                object[,] values = (object[,])Array.CreateInstance(typeof(object), new int[] { rowCount, columnCount }, new int[] { 1, 1 });
                for (int i = 1; i <= rowCount; i++)
                {
                    for (int j = 1; j <= columnCount; j++)
                    {
                        values[i, j] = sheet.getValue(row + i - 1, Column + j - 1);
                    }
                }
                return values;
            }
        }

        /// <summary>
        /// One Range for each column, left to right.
        /// </summary>
        public IEnumerable Columns
        {
            get
            {
                for (int j = 0; j < columnCount; j++)
                {
                    yield return new Range(sheet, row, Column + j, rowCount, 1);
                }
            }
        }

        public Range get_Resize(object rows, object columns)
        {
            return new Range(sheet, row, Column, Convert.ToInt32(rows), Convert.ToInt32(columns));
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < columnCount; j++)
                {
                    yield return this[i + 1, j + 1];
                }
            }
        }
    }
}
