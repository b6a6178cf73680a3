using System;
using System.Collections.Generic;
using System.IO;

namespace DORDANOR.data
{
    public static class Txt
    {
        /// <summary>
        /// "key=value" lines of resources/strings.txt, read on first use.
        /// </summary>
        private static readonly Lazy<Dictionary<string, string>> texts = new Lazy<Dictionary<string, string>>(load);

        /// <summary>
        /// The text of the key; the key itself when there is none.
        /// </summary>
        public static string get(string key)
        {
            string text;
            return texts.Value.TryGetValue(key, out text) ? text : key;
        }

        /// <summary>
        /// The application's error log: one entry on the standard error stream.
        /// </summary>
        public static void logException(Exception e)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, e);
        }

        private static Dictionary<string, string> load()
        {
            var result = new Dictionary<string, string>();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources", "strings.txt");
            if (!File.Exists(path))
                return result;
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    result[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return result;
        }
    }
}
