using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// Serves translated texts from language files. Each folder added holds one file per language,
    /// named by its LCID ("1031.txt"), in UTF-8:
    /// <code>
    /// # comment
    /// [SectionName]
    /// 12=Einstellungen
    /// </code>
    /// A text that no loaded file holds comes from the caller's built-in English fallback.
    /// </summary>
    [ComVisible(false)]
    public sealed class TextResource
    {
        /// <summary>
        /// Section of the language files that names languages, keyed by LCID.
        /// </summary>
        private const string LANGUAGE_NAMES_SECTION = "LanguageNames";

        /// <summary>
        /// A |NAME| or |/NAME| marker of the texts.
        /// </summary>
        private static readonly Regex TOKEN = new Regex(@"\|/?[A-Z][A-Z0-9_]*\|", RegexOptions.Compiled);

        /// <summary>
        /// Set by Initialize; until then every text is its fallback.
        /// </summary>
        private static TextResource _current;

        private readonly string _installationPath;
        private readonly int[] _languageIDs;

        /// <summary>
        /// The folders added, the last added first, so that it wins over the ones before it.
        /// </summary>
        private readonly List<TextResourceItem> _items = new List<TextResourceItem>();

        private TextResource(string installationPath, int[] languageIDs)
        {
            _installationPath = installationPath;
            _languageIDs = languageIDs;
        }

        /// <summary>
        /// The languages passed to Initialize, in that order; empty before it.
        /// </summary>
        public static IEnumerable<int> AvailableLanguages
        {
            get
            {
                TextResource current = _current;
                return current != null ? current._languageIDs : new int[0];
            }
        }

        /// <summary>
        /// Loads the files of the given languages from installationPath\relativeTextFolder and makes
        /// them the texts served. Further folders are added through the returned object.
        /// </summary>
        public static TextResource Initialize(string installationPath, int[] languageIDs, string relativeTextFolder)
        {
            TextResource textResource = new TextResource(installationPath, languageIDs);
            textResource.AddResourcePath(relativeTextFolder, TextResourceItem.TextResourceTypeEnum.FileResource);

            _current = textResource;
            return textResource;
        }

        /// <summary>
        /// Adds a folder (relative to the installation path, '\' separated) whose texts win over
        /// those of the folders added before. A missing folder or file adds no texts.
        /// </summary>
        public void AddResourcePath(string relativePath, TextResourceItem.TextResourceTypeEnum resourceType)
        {
            string folder = Path.Combine(_installationPath, relativePath.Replace('\\', Path.DirectorySeparatorChar));
            _items.Insert(0, new TextResourceItem(folder, _languageIDs));
        }

        /// <summary>
        /// Returns the text of textID in the section for the language, or fallback when no loaded
        /// file has it. Its |NAME| markers become {0}, {1}, ... in order of appearance, one index per
        /// marker, so the caller's String.Format arguments follow the order of the markers.
        /// </summary>
        public static string GetText(int languageID, string sectionName, int textID, string fallback)
        {
            string text = FindText(languageID, sectionName, textID) ?? fallback;

            int index = 0;
            return TOKEN.Replace(text, match => "{" + (index++).ToString(CultureInfo.InvariantCulture) + "}");
        }

        /// <summary>
        /// Returns the name of the language lcid in the language languageID, from the LanguageNames
        /// section; otherwise its English name.
        /// </summary>
        public static string GetLanguageNameTranslated(int languageID, LCIDEnum lcid)
        {
            string name = FindText(languageID, LANGUAGE_NAMES_SECTION, (int)lcid);
            if (name != null)
            {
                return name;
            }

            try
            {
                return CultureInfo.GetCultureInfo((int)lcid).EnglishName;
            }
            catch (ArgumentException)
            {
                return ((int)lcid).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The two-letter ISO 639-1 code of the language of lcid, e.g. "en" for 2057.
        /// </summary>
        public static string ISO639_1_LanguageCode(int lcid)
        {
            return CultureInfo.GetCultureInfo(lcid).TwoLetterISOLanguageName;
        }

        private static string FindText(int languageID, string sectionName, int textID)
        {
            TextResource current = _current;
            if (current == null)
            {
                return null;
            }

            foreach (TextResourceItem item in current._items)
            {
                string text = item.GetText(languageID, sectionName, textID);
                if (text != null)
                {
                    return text;
                }
            }

            return null;
        }

        /// <summary>
        /// A language ID; values are cast from LCIDs.
        /// </summary>
        public enum LCIDEnum
        {
        }

        /// <summary>
        /// The texts of one folder: language, then section, then text ID.
        /// </summary>
        [ComVisible(false)]
        public sealed class TextResourceItem
        {
            private readonly Dictionary<int, Dictionary<string, Dictionary<int, string>>> _texts = new Dictionary<int, Dictionary<string, Dictionary<int, string>>>();

            internal TextResourceItem(string folder, int[] languageIDs)
            {
                foreach (int languageID in languageIDs)
                {
                    string fileName = Path.Combine(folder, languageID.ToString(CultureInfo.InvariantCulture) + ".txt");
                    if (File.Exists(fileName))
                    {
                        _texts[languageID] = ReadFile(fileName);
                    }
                }
            }

            internal string GetText(int languageID, string sectionName, int textID)
            {
                Dictionary<string, Dictionary<int, string>> sections;
                Dictionary<int, string> section;
                string text;

                if (_texts.TryGetValue(languageID, out sections) && sections.TryGetValue(sectionName, out section) && section.TryGetValue(textID, out text))
                {
                    return text;
                }

                return null;
            }

            /// <summary>
            /// Reads "[section]" headers and "id=text" lines; blank lines, lines starting with '#'
            /// and lines before the first header or without a numeric id are skipped.
            /// </summary>
            private static Dictionary<string, Dictionary<int, string>> ReadFile(string fileName)
            {
                Dictionary<string, Dictionary<int, string>> sections = new Dictionary<string, Dictionary<int, string>>();
                Dictionary<int, string> section = null;

                foreach (string line in File.ReadAllLines(fileName, Encoding.UTF8))
                {
                    string trimmed = line.Trim();
                    if (trimmed.Length == 0 || trimmed[0] == '#')
                    {
                        continue;
                    }

                    if (trimmed[0] == '[' && trimmed[trimmed.Length - 1] == ']')
                    {
                        string sectionName = trimmed.Substring(1, trimmed.Length - 2).Trim();
                        if (!sections.TryGetValue(sectionName, out section))
                        {
                            section = new Dictionary<int, string>();
                            sections.Add(sectionName, section);
                        }

                        continue;
                    }

                    int separator = line.IndexOf('=');
                    int textID;
                    if (section != null && separator > 0 && int.TryParse(line.Substring(0, separator).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out textID))
                    {
                        section[textID] = line.Substring(separator + 1);
                    }
                }

                return sections;
            }

            /// <summary>
            /// How a resource path is read.
            /// </summary>
            public enum TextResourceTypeEnum
            {
                /// <summary>
                /// A folder with one text file per language.
                /// </summary>
                FileResource
            }
        }
    }
}
