/*
 * Holds the fixed English keys for property values and system properties, their localized texts,
 * and a map from each key to its text. initArrayLists must run before any lookup and after the
 * application's first window exists, since each key is read as a resource from that window. It
 * fills both translated lists in key order and fills the map. getTranslatedString maps an English
 * key to its localized text, and getLangIndependentString maps the text back.
 */
using System;
using System.Collections;

using System.Windows;

namespace PropertiesManager
{
    class GlobalData
    {
        /// <summary>
        /// Each key here is also a resource key; FindResource throws for a key it cannot find, so a
        /// missing resource makes initArrayLists fail.
        /// </summary>
        public static string[] valueList = {
                                           "SW-Material",
                                           "SW-BOM Part Number",
                                           "SW-Mass",
                                           "SW-Density",
                                           "SW-Volume",
                                           "SW-SurfaceArea",
                                           "SW-CenterofMassX",
                                           "SW-CenterofMassY",
                                           "SW-CenterofMassZ",
                                           "SW-Ix",
                                           "SW-Iy",
                                           "SW-Iz",
                                           "SW-Px",
                                           "SW-Py",
                                           "SW-Pz",
                                           "SW-Lxx",
                                           "SW-Lxy",
                                           "SW-Lxz",
                                           "SW-Lyx",
                                           "SW-Lyy",
                                           "SW-Lyz",
                                           "SW-Lzx",
                                           "SW-Lzy",
                                           "SW-Lzz"
                                           };

        public static string[] sysPropsValueList = {
                                            "SW-File Name",
                                            "SW-Folder Name",
                                            "SW-Short Date", 
                                            "SW-Long Date",
                                            "SW-Configuration Name",
                                            "SW-Author",
                                            "SW-Keywords",
                                            "SW-Comments",
                                            "SW-Title",
                                            "SW-Subject",
                                            "SW-Created Date",
                                            "SW-Last Saved Date",
                                            "SW-Last Saved By",
                                            "SW-Template Size",
                                            "SW-Sheet Scale",
                                            "SW-Sheet Format Size",
                                            "SW-Current Sheet",
                                            "SW-Total Sheets",
                                            "SW-Sheet Name"
                                           };

        /// <summary>
        /// Filled in the same order as their English arrays, so index i in a translated list
        /// matches index i in its source array.
        /// </summary>
        public static ArrayList valueListTranslated = new ArrayList();
        public static ArrayList sysPropsValueListTranslated = new ArrayList();

        /// <summary>
        /// Maps each English key from both arrays to its localized text, so a key must not appear
        /// twice across the two arrays.
        /// </summary>
        public static Hashtable english2LangMap = new Hashtable();

        /// <summary>
        /// Hashtable.Add throws on a key already present, so this must run only once; a second call
        /// fails at the first key.
        /// </summary>
        public static void initArrayLists()
        {
            foreach (String str in valueList)
            {
                String langStr = Application.Current.Windows[0].FindResource(str).ToString();
                valueListTranslated.Add(langStr);

                english2LangMap.Add(str, langStr);
            }

            foreach (String str in sysPropsValueList)
            {
                String langStr = Application.Current.Windows[0].FindResource(str).ToString();
                sysPropsValueListTranslated.Add(langStr);

                english2LangMap.Add(str, langStr);
            }

        }

        /// <summary>
        /// Reverse lookup by a linear scan of the map. Text that matches no translation is returned
        /// unchanged, so English input or free text passes through. If two keys share one
        /// translation, which key is returned depends on the Hashtable's enumeration order.
        /// </summary>
        public static string getLangIndependentString(string langStr)
        {
            foreach (DictionaryEntry entry in english2LangMap)
            {
                if (entry.Value.Equals(langStr))
                {
                    return entry.Key.ToString();
                }
            }

            return langStr;
        }

        /// <summary>
        /// engStr must be a key in the map: the Hashtable indexer returns null for a missing key,
        /// and calling ToString on it throws NullReferenceException.
        /// </summary>
        public static string getTranslatedString(string engStr)
        {
            return english2LangMap[engStr].ToString();
        }
    }
}
