// Stand-in for Xamarin.Essentials' Preferences (the served package's netstandard build only
// throws): string and bool values kept in preferences.txt in the app data folder, so they
// outlive a run. One "key<TAB>value" line per entry.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only string and bool overloads exist here, with no sharedName argument and no ContainsKey,
    /// Remove or Clear; Essentials' Preferences also has int, long, double, float and DateTime
    /// overloads and keeps values in the platform's settings store rather than a text file.
    /// </summary>
    public static class Preferences
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.txt");

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static bool Get(string key, bool defaultValue)
        {
            var text = Get(key, (string)null);
            return bool.TryParse(text, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// A null value removes the key.
        /// </summary>
        public static void Set(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                Save(values);
            }
        }

        public static void Set(string key, bool value)
        {
            Set(key, value.ToString());
        }

        static Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>();
            var path = FilePath;
            if (!File.Exists(path))
            {
                return values;
            }
            foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
            {
                var tab = line.IndexOf('\t');
                if (tab > 0)
                {
                    values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                }
            }
            return values;
        }

        static void Save(Dictionary<string, string> values)
        {
            var text = new StringBuilder();
            foreach (var pair in values)
            {
                text.Append(Escape(pair.Key)).Append('\t').Append(Escape(pair.Value)).Append('\n');
            }
            File.WriteAllText(FilePath, text.ToString(), new UTF8Encoding(false));
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            var result = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    i++;
                    result.Append(s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i] == 'r' ? '\r' : s[i]);
                }
                else
                {
                    result.Append(s[i]);
                }
            }
            return result.ToString();
        }
    }
}
