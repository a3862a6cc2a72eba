// Part of the stand-in for Office's Excel interop; see Application.cs.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// One sheet's name and cell values, rows and columns numbered from 1.
    /// </summary>
    public class Worksheet
    {
        public string Name;
        public Range Cells;
        private List<object[]> rows;

        public Worksheet(string name, List<object[]> rows)
        {
            Name = name;
            this.rows = rows;
            Cells = new Range(this, 1, 1, 1, 1);
        }

        /// <summary>
        /// cell1 is an A1 range such as "B2:D9" or a single cell such as "C7"; "$" signs are
        /// ignored and reversed corners are put in order. cell2 is not used.
        /// </summary>
        public Range get_Range(object cell1, object cell2)
        {
            string[] corners = cell1.ToString().Replace("$", "").Split(':');
            Match first = Regex.Match(corners[0], "^([A-Za-z]+)([0-9]+)$");
            Match last = Regex.Match(corners[corners.Length - 1], "^([A-Za-z]+)([0-9]+)$");
            if (corners.Length > 2 || !first.Success || !last.Success)
            {
                throw new ArgumentException("Not a cell range: " + cell1);
            }
            int firstColumn = columnNumber(first.Groups[1].Value), lastColumn = columnNumber(last.Groups[1].Value);
            int firstRow = int.Parse(first.Groups[2].Value), lastRow = int.Parse(last.Groups[2].Value);
            return new Range(this, Math.Min(firstRow, lastRow), Math.Min(firstColumn, lastColumn),
                             Math.Abs(lastRow - firstRow) + 1, Math.Abs(lastColumn - firstColumn) + 1);
        }

        /// <summary>
        /// Excel's Value2 of one cell: a number as double (dates too, as OLE dates, and durations
        /// as days), text, a bool, or null for a blank cell.
        /// </summary>
        internal object getValue(int row, int column)
        {
            object value = null;
            if (row <= rows.Count && column <= rows[row - 1].Length)
            {
                value = rows[row - 1][column - 1];
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToOADate();
            }
            if (value is TimeSpan)
            {
                return ((TimeSpan)value).TotalDays;
            }
            if (value == null || value is string || value is bool)
            {
                return value;
            }
            return Convert.ToDouble(value);
        }

        private static int columnNumber(string columnName)
        {
            int number = 0;
            foreach (char letter in columnName.ToUpperInvariant())
            {
                number = number * 26 + letter - 'A' + 1;
            }
            return number;
        }
    }
}
