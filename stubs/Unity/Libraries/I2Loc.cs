// Stand-in for I2 Localization's LocalizationManager: its terms come from the terms file that ships with the main code
// (Resources/I2Languages.json beside the program: {"languages": [...], "terms": {"Term": ["text in language 1", ...]}}).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        sealed class TermsFile
        {
            [JsonProperty("languages")] public List<string> Languages = new List<string>();
            [JsonProperty("terms")] public Dictionary<string, List<string>> Terms = new Dictionary<string, List<string>>();
        }

        public const string FileName = "I2Languages.json";
        static TermsFile _file;
        static string _current;

        static TermsFile File
        {
            get
            {
                if (_file != null) return _file;
                string path = Path.Combine(AppContext.BaseDirectory, "Resources", FileName);
                _file = System.IO.File.Exists(path) ? JsonConvert.DeserializeObject<TermsFile>(System.IO.File.ReadAllText(path)) : new TermsFile();
                return _file;
            }
        }

        public static event Action OnLocalizeEvent;

        public static string CurrentLanguage
        {
            get => _current ??= File.Languages.FirstOrDefault() ?? "English";
            set
            {
                if (!HasLanguage(value) || value == CurrentLanguage) return;
                _current = value;
                OnLocalizeEvent?.Invoke();
            }
        }

        public static bool HasLanguage(string language) => language != null && File.Languages.Contains(language);
        public static List<string> GetAllLanguages() => File.Languages.ToList();

        /// <summary>The term's text in the current language; null for a term the file lacks, as I2 answers.</summary>
        public static string GetTranslation(string term)
        {
            if (term == null || !File.Terms.TryGetValue(term, out List<string> texts)) return null;
            int index = File.Languages.IndexOf(CurrentLanguage);
            return index >= 0 && index < texts.Count && !string.IsNullOrEmpty(texts[index]) ? texts[index] : texts.FirstOrDefault();
        }
    }
}
