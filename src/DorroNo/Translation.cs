/*
 * Looks up display strings either from a translations XML resource embedded in this assembly or
 * from the shared Translations service. The embedded resource is parsed on first use, and only the
 * element for the current UI language is cached in a static field. Local lookups return their key
 * when no translation is available.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;
using IXVEVO.SupportFramework.Common.AppProperties;
using System.Xml;
using IXVEVO.SupportFramework.Localization;
using IXVEVO.SupportFramework.Common.Utilities;

namespace DorroNo
{
    public class Translation
    {
        /// <summary>
        /// Directory of the executing assembly, found by cutting its path at the last backslash.
        /// </summary>
        public static string AppPath = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf('\\'));
        static XElement HPRCTransXMLNode;

        /// <summary>
        /// Loads the translations for the current UI language from the embedded Localization.xml.
        /// </summary>
        private static void LoadDefectCodeTranslations()
        {
            // don't reload translations if we've loaded them once already
            if (HPRCTransXMLNode == null)
            {
                try
                {
                    // If the resource, the root element or the language element is missing, the
                    // field stays null and loading is tried again on the next lookup.
                    HPRCTransXMLNode = XDocument.Load(XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream("DorroNo.Localization.xml"))).Element("Localization").Element(SupportAssistantCommon.UILanguage);
                }
                catch (System.Exception)
                {
                    // acquiring a translation is not critical, just return the key value
                }
            }
        }

        public static String GetDefectCodeTranslationFor(String transkey)
        {
            if (HPRCTransXMLNode == null)
            {
                // load translations only when they're needed
                LoadDefectCodeTranslations();
            }

            // if we couldn't load translations, just return the key value
            if (HPRCTransXMLNode == null) return transkey;

            // The key is used as a child element name, so it must be a valid XML name; an invalid
            // one throws here.
            XElement e = HPRCTransXMLNode.Element(transkey);
            if (e == null)
                return transkey;

            return e.Value;
        }

        public static String GetLocalizedStr(string strName, String defaultValue, bool isFromGlobal)
        {
            string localizedStr = defaultValue;

            try
            {
                if (isFromGlobal)
                {
                    localizedStr = Translations.Instance.GetTranslationFromKey(strName);
                }
                else
                {
                    #region from local xml for Dezide page
                    // This path never returns defaultValue for a missing entry, because
                    // GetDefectCodeTranslationFor gives back the key itself; defaultValue survives
                    // only when an exception is thrown. Example: ("X", "Y", false) with no entry X
                    // returns "X".
                    localizedStr = GetDefectCodeTranslationFor(strName);
                    #endregion
                }
            }
            catch (System.Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(String.Format("Error when try to get translation for {0}, error: {1}", strName, ex.Message), DebugLog.IndentType.Level0);
                }
            }

            return localizedStr;
        }
    }
}
