/*
 * Holds a nine-column tab-separated table of series records, each with id, name, brand, price,
 * type, two float dimensions, wheelbase text and description, in a static list filled by Parse and
 * cleared by UnInitialize. Get searches that list linearly.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Config
{
    public class CfgSeries
    {
        public static string file { get { return "series.txt"; } }
        /// <summary>
        /// Four display names, the first an empty string.
        /// </summary>
        public static string[] arrBoardTypeName = new string[4] { string.Empty, "舞板", "平花/全能", "速降" };

        public int id { get; private set; }
        public string name { get; private set; }
        public string brand { get; private set; }
        public int price { get; private set; }
        public int type { get; private set; }
        public float length { get; private set; }
        public float width { get; private set; }
        public string wheelbase { get; private set; }
        public string desc { get; private set; }

        public static List<CfgSeries> listAll { get; private set; }

        internal static void Parse(string str)
        {
            listAll = new List<CfgSeries>();
            string[] arrLine = str.Split('\n');
            // The first two lines are skipped as headers; blank lines and rows with fewer than
            // nine columns are skipped too.
            for (int i = 2; i < arrLine.Length; ++i)
            {
                if (string.IsNullOrEmpty(arrLine[i]))
                {
                    continue;
                }
                string[] arrStr = arrLine[i].Split('\t');
                if (arrStr.Length < 9)
                {
                    continue;
                }

                var cfg = new CfgSeries();
                cfg.id = int.Parse(arrStr[0].Trim());
				cfg.name = arrStr[1].Trim();
				cfg.brand = arrStr[2].Trim();
				cfg.price = int.Parse(arrStr[3].Trim());
				cfg.type = int.Parse(arrStr[4].Trim());
				// Invariant culture makes a value such as 1.5 parse the same on devices whose
				// locale writes a decimal comma.
				cfg.length = float.Parse(arrStr[5].Trim(), System.Globalization.CultureInfo.InvariantCulture);
				cfg.width = float.Parse(arrStr[6].Trim(), System.Globalization.CultureInfo.InvariantCulture);
				cfg.wheelbase = arrStr[7].Trim();
                // The last column is trimmed, which drops a trailing carriage return left by
                // splitting CRLF text on line feeds.
                cfg.desc = arrStr[8].Trim();
				listAll.Add(cfg);
            }
        }

        /// <summary>
        /// Returns the first row with this id, or null; listAll must already be parsed.
        /// </summary>
        public static CfgSeries Get(int id)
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

		public static void UnInitialize()
		{
			listAll = null;
		}
    }
}
