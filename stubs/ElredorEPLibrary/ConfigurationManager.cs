// Stand-in for ConfigurationManager of the maker's shared library ElredorEPLibrary, which no registry
// serves. It reads the passwords from EPBatchFacility.xml, where they stand as plain text:
// <EPBatchFacility><Password key=".." user="..">password</Password></EPBatchFacility>
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ElredorEPLibrary
{
    public class ConfigurationManager
    {
        private XDocument document;

        public static ConfigurationManager Instance { get; } = new ConfigurationManager();

        public void Initialize(string path)
        {
            document = XDocument.Load(path);
        }

        public string PasswordForKey(string key, string user)
        {
            XElement entry = document.Root.Elements("Password")
                .FirstOrDefault(e => (string)e.Attribute("key") == key && (string)e.Attribute("user") == user);
            if (entry == null)
            {
                throw new KeyNotFoundException("No password for key [" + key + "] and user [" + user + "]");
            }
            return entry.Value;
        }
    }
}
