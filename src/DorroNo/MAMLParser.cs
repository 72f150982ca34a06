/*
 * Turns a message file into HTML text. The caller passes a path, which is kept in a field and then
 * read by the transform step. For ".xml" files, namespace attributes are stripped and the root
 * section and each link element get extra child elements: a running number, a launch folder and
 * the file name. The result is run through a stylesheet that sits beside the running executable.
 * If any step fails, the partly processed XML is returned instead of HTML, and other file types
 * come back as raw text.
 */
using IXVEVO.SupportFramework.Common.AppProperties;
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Windows;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Xml.Linq;
using System.IO;
using System.Xml.XPath;
using System.Text.RegularExpressions;

namespace DorroNo
{
    //This Class is used to Parse MAML Message
    //Main interfaces:
    // 1. ParseXML
    internal class MAMLParser
    {
        /// <summary>
        /// Written by ParseXML and read by TransformXMLToHTML, so the path passed in must be set
        /// before the transform runs; one instance handles one path at a time.
        /// </summary>
        internal string gXMLPath;

        /// <summary>
        /// Returns HTML when the transform works, otherwise the file's text in whatever state it
        /// reached; read errors on the file are not caught here and reach the caller.
        /// </summary>
        public string ParseXML(string pXMLPath)
        {
            gXMLPath = pXMLPath;
            return TransformXMLToHTML();
        }

        private string TransformXMLToHTML()
        {
            // The stylesheet path is the executable's folder plus the file name, e.g.
            // "C:\App\viewer.exe" gives "C:\App\MAMLStyleSheet.Xsl".
            string exePath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            int exeNameStartIndex = exePath.LastIndexOf('\\');
            string xslPath = exePath.Substring(0, exeNameStartIndex) + "\\MAMLStyleSheet.Xsl";

            string sXMLData = System.IO.File.ReadAllText(gXMLPath);
            string sXMLName = System.IO.Path.GetFileNameWithoutExtension(gXMLPath);
            StringWriter stringWriter = new System.IO.StringWriter();
            // Case-insensitive, so ".xml" and ".Xml" both count; any other extension skips parsing
            // and returns the text unchanged.
            if (Path.GetExtension(gXMLPath).ToUpper() == ".XML")  //check it is a xmL file
            {
                // Removing xmlns and xsi attributes leaves element names unqualified, so the
                // plain-name lookups such as "faq" and "navigationLink" in ProcessMAMLXML can
                // match them.
                string attrPattern = @"xmlns(:\w+)?=""([^""]+)""|xsi(:\w+)?=""([^""]+)""";
                sXMLData = Regex.Replace(sXMLData, attrPattern, "");
                try
                {
                    sXMLData = ProcessMAMLXML(sXMLData, sXMLName);
                    XslCompiledTransform mXslTrans = new XslCompiledTransform();
                    mXslTrans.Load(xslPath);
                    XmlReader dbgReader = XmlReader.Create(new StringReader(sXMLData));
                    mXslTrans.Transform(dbgReader, null, stringWriter);
                }
                catch
                {
                    // Reached on parse, processing, stylesheet-load or transform errors; if
                    // ProcessMAMLXML already succeeded, the returned text includes its added
                    // elements.
                    return sXMLData; // return as it is
                }
                return stringWriter.ToString();
            }
            return sXMLData;
        }


        private string ProcessMAMLXML(string Inxml, string sXMLName)
        {
            XDocument xdoc = XDocument.Parse(Inxml);

            // The root itself is checked for "faq"; otherwise a "procedural" child of the root is
            // used, and if neither exists no solutionpath or xmlname is added.
            XElement navroot = xdoc.Element("faq");
            if (navroot != null)
            {
                navroot.Add(new XElement("solutionpath", getSolutionPath()));
                navroot.Add(new XElement("xmlname", sXMLName));
            }
            else
            {
                navroot = xdoc.Root.Element("procedural");

                if (navroot != null)
                {
                    navroot.Add(new XElement("solutionpath", getSolutionPath()));
                    navroot.Add(new XElement("xmlname", sXMLName));
                }
            }

            // update value for NavigationLink No.
            int value = 0;
            // Each link kind has its own 1-based counter, reset to 0 between kinds, so the first
            // navigationLink and the first glossaryEntryLink both get value 1.
            foreach (var elem in xdoc.Descendants("navigationLink"))
            {
                ++value;
                elem.Add(new XElement("value", value.ToString()));
                elem.Add(new XElement("path", getSolutionPath()));
                elem.Add(new XElement("MessageId", sXMLName));
            }

            // update value for GlossaryEntryLink No.
            value = 0;
            foreach (var elem in xdoc.Descendants("glossaryEntryLink"))
            {
                ++value;
                elem.Add(new XElement("value", value.ToString()));
                elem.Add(new XElement("path", getSolutionPath()));
                elem.Add(new XElement("MessageId", sXMLName));
            }

            // update value for ShellExecuteLink No.
            value = 0;
            foreach (var elem in xdoc.Descendants("shellExecuteLink"))
            {
                // Only the first space-separated token of the command picks the case, e.g.
                // "control.exe /name X" becomes "CONTROL.EXE"; a link with no command element
                // throws and falls back to the untransformed text.
                string sPath = elem.Element("command").Value;
                string sFullPath = string.Empty;
                string[] arrPath = sPath.Split(' ');
                if (arrPath.Length > 0)
                {
                    sFullPath = arrPath[0];
                }

                switch (sFullPath.ToUpper())
                {
                    case "CLEANMGR.EXE":
                    case "CONTROL.EXE":
                    case "EXPLORER.EXE":
                    case "POWERCFG.CPL":
                    case "RECOVERYDRIVE.EXE":
                    case "RUNDLL32.EXE":
                        ++value;
                        elem.Add(new XElement("value", value.ToString()));
                        // The empty path marks these commands to run from the application's own
                        // location rather than the solutions folder.
                        elem.Add(new XElement("path", "")); // Launch from application path 
                        elem.Add(new XElement("MessageId", sXMLName));
                        break;

                    case "HPBATTERYSERVICELAUNCHER.EXE":
                    case "HPSA_BUY_BATTERY.EXE":
                    case "HPSASCRIPT.EXE":
                    case "SOLUTION_RECOVERYPGM.EXE":
                        ++value;
                        elem.Add(new XElement("value", value.ToString()));
                        elem.Add(new XElement("path", getSolutionPath()));
                        elem.Add(new XElement("MessageId", sXMLName));
                        break;
                    // Unrecognised commands get no value and do not advance the counter, so
                    // recognised, unknown, recognised gives values 1 and 2.
                    default:
                        elem.Add(new XElement("path", getSolutionPath())); // Launch from solution path for all other cases.
                        elem.Add(new XElement("MessageId", sXMLName));
                        break;
                }
            }
            return ToStringWithDeclaration(xdoc);
        }

        /// <summary>
        /// Saving through a StringWriter keeps the XML declaration, which XDocument.ToString omits;
        /// the declaration names UTF-16, the writer's encoding.
        /// </summary>
        private string ToStringWithDeclaration(XDocument doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }
            var sb = new StringBuilder();
            var sw = new StringWriter(sb);
            doc.Save(sw);
            return sb.ToString();
        }

        /// <summary>
        /// Gets the main application path.
        /// </summary>
        /// <returns></returns>
        private string getMainAppPath()
        {
            // If MainAppPath throws, the path is rebuilt under Program Files, using the "(x86)"
            // folder on the drive holding the system directory when the system is 64-bit.
            string solutionsPath;
            try
            {
                solutionsPath = SupportAssistantCommon.MainAppPath;
            }
            catch
            {
                solutionsPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

                if (SharedCommon.Is64BitSystem)
                {
                    solutionsPath = Path.GetPathRoot(Environment.SystemDirectory) + "Program Files (x86)";
                }

                // The trailing backslash is needed because the callers append folder names such as
                // "Solutions\" straight onto this string.
                solutionsPath += @"\MellaDor\HP Support Framework\";
            }
            return solutionsPath;
        }

        /// <summary>
        /// Gets the solution path.
        /// </summary>
        /// <returns></returns>
        private string getSolutionPath()
        {
            return getMainAppPath() + @"Solutions\";
        }

        /// <summary>
        /// Gets the resource path.
        /// </summary>
        /// <returns></returns>
        private string getResourcePath()
        {
            return getMainAppPath() + @"Resources\";
        }

    }
}
