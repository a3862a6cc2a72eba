/*
 * Holds one parent's data: control and value pairs, a set of item strings, and a range with its
 * sheet index.
 */
using System.Collections.Generic;

namespace PropertiesManager
{
    class ParentItemData
    {
        public List<KeyValuePair<PropertyManagerControl, string>> headerAndValueList = new List<KeyValuePair<PropertyManagerControl, string>>();
        public HashSet<string> itemStrHash = new HashSet<string>();
        /// <summary>
        /// Starts as an empty range on sheet 1, since sheet indexes here count from one.
        /// </summary>
        public KeyValuePair<string, int> rangeAndSheetIndexPair = new KeyValuePair<string, int>("", 1);
    }
}
