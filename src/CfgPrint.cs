/*
 * Loads a tab-separated table into a static list of records, each holding an id, a series number,
 * a name and a picture path, and answers lookups over it. Parse must run before any lookup, since
 * listAll stays null until then and is set back to null by UnInitialize.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Config
{
    public class CfgPrint
    {
        public static string file { get { return "print.txt"; } }

        public int id { get; private set; }
        public int series { get; private set; }
        public string name { get; private set; }
        public string pic { get; private set; }

        public static List<CfgPrint> listAll { get; private set; }

        internal static void Parse(string str)
        {
            // Each call replaces the list, so parsing twice keeps only the second table's rows.
            listAll = new List<CfgPrint>();
            string[] arrLine = str.Split('\n');
            // Starting at index 2 treats the first two lines as headers that are never parsed.
            for (int i = 2; i < arrLine.Length; ++i)
            {
                if (string.IsNullOrEmpty(arrLine[i]))
                {
                    continue;
                }
                string[] arrStr = arrLine[i].Split('\t');
                // Rows with fewer than four tab-separated columns are skipped; extra columns are
                // ignored.
                if (arrStr.Length < 4)
                {
                    continue;
                }

                var cfg = new CfgPrint();
                // Trim also strips a trailing carriage return left by splitting CRLF text on line
                // feeds; int.Parse throws on a non-numeric id, ending the parse with only the rows
                // added so far.
                cfg.id = int.Parse(arrStr[0].Trim());
				cfg.series = int.Parse(arrStr[1].Trim());
                cfg.name = arrStr[2].Trim();
				cfg.pic = arrStr[3].Trim();
                listAll.Add(cfg);
            }
        }

        /// <summary>
        /// Linear search; with duplicate ids the first row in file order wins, and null means no
        /// match.
        /// </summary>
        public static CfgPrint Get(int id)
        {
            for (int i = 0; i < listAll.Count; ++i)
            {
                if (listAll[i].id == id)
                {
                    return listAll[i];
                }
            }
            return null;
        }

        public static CfgPrint GetFirstBySeries(int series)
        {
            for (int i = 0; i < listAll.Count; ++i)
            {
                if (listAll[i].series == series)
                {
                    return listAll[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Always returns a new list, empty when no row has that series.
        /// </summary>
        public static List<CfgPrint> GetBySeries(int series)
        {
            List<CfgPrint> listPrint = new List<CfgPrint>();
            for (int i = 0; i < listAll.Count; ++i)
            {
                if (listAll[i].series == series)
                {
                    listPrint.Add(listAll[i]);
                }
            }
            return listPrint;
        }

        public static void UnInitialize()
        {
            listAll = null;
        }
    }
}
