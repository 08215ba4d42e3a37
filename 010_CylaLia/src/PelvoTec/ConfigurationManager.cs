/*
 * Loads an app.config-style XML file from the executing assembly's folder into memory, answers key
 * lookups against its appSettings add elements, and saves the whole document after each change.
 * Each instance reads the file only once, in its constructor, so later lookups do not see edits
 * made through other instances. If the file is missing, construction creates it, so even a
 * read-only use leaves a skeleton file on disk.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using System.IO;
using System.Reflection;

namespace PelvoTec
{
    public class ConfigurationManager
    {
        string filePath;
        XDocument configFile;
        public ConfigurationManager():this("app.config")
        {

        }
        public ConfigurationManager(string fileName)
        {
            var exePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            filePath = System.IO.Path.Combine(exePath, fileName);

            if(File.Exists(filePath))
            {
                using (var sr = new StreamReader(filePath))
                using (var reader = XmlReader.Create(sr))
                {
                    configFile = XDocument.Load(reader);
                }
            }
            else
            {
                // The skeleton is a configuration root holding one empty appSettings section, so
                // later lookups and additions find a section.
                configFile = new XDocument(
                    new XElement("configuration",
                        new XElement("appSettings")));
                configFile.Save(filePath);
            }
        }

        public string GetAppSetting(string key)
        {
            // An absent key gives an empty string, and an add element without a value attribute
            // gives null. Single throws if the key appears more than once.
            string value =
                        configFile
                            .Descendants("appSettings")
                            .SelectMany(set => set.Descendants("add"), (set, k) => new { set, k })
                            .Where(@t => (string)@t.k.Attribute("key") == key)
                            .Select(@t => (string)@t.k.Attribute("value"))
                            .DefaultIfEmpty("").Single();
            return value;
        }

        public void SetAppSettings(string key, string value, string id)
        {
            var datum =
                        configFile
                            .Descendants("appSettings")
                            .SelectMany(set => set.Descendants("add"), (set, k) => new { set, k })
                            .Where(@t => (string)@t.k.Attribute("key") == key)
                            .Select(@t => @t.k)
                            .DefaultIfEmpty(null).Single();
            // A new key is appended to the appSettings section together with a device entry
            // carrying id. Single throws if the file holds several sections.
            if (datum == null)
            {
                var config = configFile
                            .Descendants("appSettings")
                            .Select(set => set)
                            .DefaultIfEmpty(null).Single();

                config.Add(new XElement("add", new XAttribute("key", key), new XAttribute("value", value)));
                config.Add(new XElement("add", new XAttribute("key", "device"), new XAttribute("value", id)));

            }
            else
                datum.SetAttributeValue("value", value);

            configFile.Save(filePath);
        }

        public static bool ScannerEnabled
        {
            get
            {
                ConfigurationManager cm = new ConfigurationManager();
                var scn = cm.GetAppSetting("builtinScanner");
                // Only true or false, in any case, parses; any other non-empty value makes
                // Boolean.Parse throw. An empty or absent setting gives false.
                return ((scn != null) && !string.IsNullOrEmpty(scn) && Boolean.Parse(scn));
            }
        }

        public bool ExistsAppSetting(string key)
        {
            string value =
                        configFile
                            .Descendants("appSettings")
                            .SelectMany(set => configFile.Descendants("add"), (set, k) => new { set, k })
                            .Where(@t => (string)@t.k.Attribute("key") == key)
                            .Select(@t => (string)@t.k.Attribute("value"))
                            .DefaultIfEmpty("").Single();
            // A key whose value is empty counts as absent.
            return !string.IsNullOrEmpty(value);
        }
    }
}
