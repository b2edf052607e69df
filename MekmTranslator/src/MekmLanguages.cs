using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MekmTranslator
{
    /// <summary>
    /// The language data: one key a line, then its text for each language, separated by tabs. The
    /// first line names the languages ("key", "de", "en", ...). Backslash, tab and line breaks in
    /// a text are written as \\, \t and \n.
    /// </summary>
    public static class MekmLanguages
    {
        public static string Programname = "";

        /// <summary>
        /// The UI language as a two-letter code; German is the language of the texts in the code.
        /// </summary>
        public static string LanguageID = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        private static readonly object sync = new object();
        private static string fileName = null;
        private static List<string> languages = new List<string> { "de" };
        private static Dictionary<string, string[]> texts = new Dictionary<string, string[]>();

        public static void Load(string file)
        {
            Load(file, null);
        }

        /// <summary>
        /// The file wins when it exists; otherwise the program's embedded copy is read.
        /// </summary>
        public static void Load(string file, string embedded)
        {
            string data = File.Exists(file) ? File.ReadAllText(file, Encoding.UTF8) : embedded ?? "";
            List<string> langs = new List<string> { "de" };
            Dictionary<string, string[]> read = new Dictionary<string, string[]>();
            string[] lines = data.Replace("\r\n", "\n").Split('\n');
            if (lines[0].StartsWith("key\t"))
            {
                langs = new List<string>(lines[0].Split('\t'));
                langs.RemoveAt(0);
            }
            for (int i = 1; i < lines.Length; i++)
            {
                string[] parts = lines[i].Split('\t');
                if (parts[0] == "") continue;
                string[] row = new string[langs.Count];
                for (int l = 0; l < row.Length && l + 1 < parts.Length; l++)
                {
                    row[l] = Unescape(parts[l + 1]);
                }
                read[parts[0]] = row;
            }
            lock (sync)
            {
                fileName = file;
                languages = langs;
                texts = read;
            }
        }

        /// <summary>
        /// Writes every key met so far back to the loaded file, with the German text from the code.
        /// </summary>
        public static void Save()
        {
            lock (sync)
            {
                if (fileName == null) return;
                StringBuilder sb = new StringBuilder("key\t" + string.Join("\t", languages) + "\n");
                List<string> keys = new List<string>(texts.Keys);
                keys.Sort(StringComparer.Ordinal);
                foreach (string key in keys)
                {
                    sb.Append(key);
                    foreach (string text in texts[key])
                    {
                        sb.Append('\t').Append(Escape(text ?? ""));
                    }
                    sb.Append('\n');
                }
                File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
            }
        }

        /// <summary>
        /// The text for LanguageID when the data has one, else the German text given.
        /// </summary>
        public static string Translate(string key, string german)
        {
            lock (sync)
            {
                string[] row;
                if (!texts.TryGetValue(key, out row))
                {
                    row = new string[languages.Count];
                    texts[key] = row;
                }
                int de = languages.IndexOf("de");
                if (de >= 0) row[de] = german;
                int lang = languages.IndexOf(LanguageID);
                return lang >= 0 && !string.IsNullOrEmpty(row[lang]) ? row[lang] : german;
            }
        }

        /// <summary>
        /// Translates the texts of the named controls and tool strip items below, keyed by prefix
        /// and name. Texts starting with "~" are placeholders that the code fills, and user input
        /// (text and combo boxes) is left alone.
        /// </summary>
        internal static void TranslateControls(string prefix, Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                if (control.Name != "" && !(control is TextBoxBase) && !(control is ComboBox) && IsText(control.Text))
                {
                    control.Text = Translate(prefix + control.Name, control.Text);
                }
                if (control is ToolStrip)
                {
                    foreach (ToolStripItem item in ((ToolStrip)control).Items)
                    {
                        if (item.Name != "" && IsText(item.Text)) item.Text = Translate(prefix + item.Name, item.Text);
                    }
                }
                TranslateControls(prefix, control.Controls);
            }
        }

        internal static bool IsText(string text)
        {
            return !string.IsNullOrEmpty(text) && !text.StartsWith("~");
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "").Replace("\n", "\\n");
        }

        private static string Unescape(string text)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    char c = text[++i];
                    sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
                else
                {
                    sb.Append(text[i]);
                }
            }
            return sb.ToString();
        }
    }
}
