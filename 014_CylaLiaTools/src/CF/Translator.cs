using System.Collections.Generic;
using System.IO;
using System.Text;
using CylaLia.Tools.Config;

namespace CylaLia.Tools.CF
{
    /// <summary>
    /// Translates the texts of the user interface into the language of the uiLanguage setting. The
    /// translations are read from Languages\{uiLanguage}.txt beside the program, one "text&lt;TAB&gt;translation"
    /// pair a line; a text with no translation is shown as it is.
    /// </summary>
    public class Translator
    {
        private static readonly object _sync = new object();
        private static Translator _currentTranslator;

        private readonly Dictionary<string, string> _translations = new Dictionary<string, string>();

        private Translator(string language)
        {
            if (string.IsNullOrEmpty(language))
                return;
            string file = Path.Combine(Path.Combine(Utils.GetApplicationDirectory(), "Languages"), language + ".txt");
            if (!File.Exists(file))
                return;
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0)
                    _translations[line.Substring(0, tab)] = line.Substring(tab + 1);
            }
        }

        /// <summary>
        /// The translator of the current uiLanguage setting.
        /// </summary>
        public static Translator CurrentTranslator
        {
            get
            {
                lock (_sync)
                {
                    if (_currentTranslator == null)
                        _currentTranslator = new Translator(new ConfigReader().ReadValue("uiLanguage"));
                    return _currentTranslator;
                }
            }
        }

        /// <summary>
        /// Drops the current translator, so the next text is translated for the setting as it is now.
        /// </summary>
        public static void ResetTranslator()
        {
            lock (_sync)
                _currentTranslator = null;
        }

        public string Translate(string text)
        {
            string translation;
            if (text != null && _translations.TryGetValue(text, out translation))
                return translation;
            return text;
        }
    }
}
