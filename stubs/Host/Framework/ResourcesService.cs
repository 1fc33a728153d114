// Stand-in for the host client's JALLATIX.EIVS.CoreService library: the language resource service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace JALLATIX.EIVS.CoreService.Services
{
    public static class ResourcesService
    {
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

        // Merges "{addInName}.lang.xml" beside the assemblies (<Language><String key="...">text</String></Language>);
        // overwrite: its texts replace ones already merged. A missing file is skipped.
        public static void MergeLanguageByAddInNames(string addInName, bool overwrite)
        {
            string path = Path.Combine(AppContext.BaseDirectory, addInName + ".lang.xml");
            if (!File.Exists(path))
            {
                return;
            }
            lock (Texts)
            {
                foreach (XElement element in XDocument.Load(path).Root.Elements("String"))
                {
                    string key = (string)element.Attribute("key");
                    if (overwrite || !Texts.ContainsKey(key))
                    {
                        Texts[key] = element.Value;
                    }
                }
            }
        }

        public static string FindLanguageResource(string key)
        {
            string text;
            lock (Texts)
            {
                return key != null && Texts.TryGetValue(key, out text) ? text : key;
            }
        }
    }
}
