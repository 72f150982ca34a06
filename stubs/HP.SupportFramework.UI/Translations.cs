// Stand-in for the framework's global translations, which can't be had: looks the keys up in the embedded Translations.xml.
using System.Reflection;
using System.Xml.Linq;

namespace IXVEVO.SupportFramework.Localization
{
    public class Translations
    {
        private static readonly Translations _instance = new Translations();
        private readonly XElement _strings;

        private Translations()
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Translations.xml"))
            {
                _strings = XDocument.Load(stream).Root;
            }
        }

        public static Translations Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The text of a global key; the key itself when it has none
        /// </summary>
        public string GetTranslationFromKey(string key)
        {
            XElement text = _strings.Element(key);
            return text == null ? key : text.Value;
        }
    }
}
