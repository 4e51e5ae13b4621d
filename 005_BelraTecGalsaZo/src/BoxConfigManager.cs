using System;
using System.Collections.Generic;
using System.Xml;

namespace BelraTec.GalsaZo
{
    public class BoxConfigManager
    {
        #region Private members 
        /// <summary>
        /// The loaded document; SaveTo writes the cached sections back into it.
        /// </summary>
        internal XmlDocument configXml;
        internal string configFileFullName;
        internal Dictionary<string, Dictionary<string, string>> customSettings = new Dictionary<string, Dictionary<string, string>>();

        // C# XML configuration maintainer 
        private static Dictionary<string, BoxConfigManager> xmlConfigs =
            new Dictionary<string, BoxConfigManager>();
        #endregion Private members

        /// <summary>
        /// Throws if the file is missing or malformed; XmlResolver is null so external entities and
        /// DTDs are not fetched.
        /// </summary>
        internal BoxConfigManager(string configFileFullName)
        {
            this.configFileFullName = configFileFullName;

            configXml = new XmlDocument();
            configXml.XmlResolver = null;
            configXml.Load(configFileFullName);

            // Loads appSettings up front so the AppSettings property can index the cache; if the
            // section is absent, that property throws.
            GetSection("appSettings");
        }

        // *********************************************************************
        //  CreateBoxConfigManager method
        //
        /// <summary>
        /// Responsible for obtaining a instance of this class that represet the file
        /// specified in the parameter
        /// </summary>
        /// <param name="configFileFullName">Name of the file to access</param>
        /// <returns>An instance of the ConfigManager in memory</returns>

        public static BoxConfigManager CreateBoxConfigManager(string configFileFullName)
        {
            // Instances are cached per path, case-insensitively, so all callers share one
            // in-memory copy of each file. The cache has no lock.
            try
            {
                string key = configFileFullName.ToLower();
                if (xmlConfigs.ContainsKey(key))
                {
                    return xmlConfigs[key];
                }
                BoxConfigManager boxConfig = new BoxConfigManager(configFileFullName);
                xmlConfigs.Add(key, boxConfig);
                return boxConfig;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        // *********************************************************************
        //  AppSettings property
        //
        /// <summary>
        /// Property wich acts as an abstration of GetSection("appSettings")
        /// </summary>

        public Dictionary<string, string> AppSettings
        {
            // Throws KeyNotFoundException if the file has no appSettings section.
            get { return customSettings["appSettings"]; }
        }

        // *********************************************************************
        //  GetSection method
        //
        /// <summary>
        /// Returns a dictionary of all the key/value pairs inside the specified section
        /// </summary>
        /// <param name="sectionPath">path of the section to return</param>
        /// <returns>Dictionary with the values inside the specified section</returns>
        /// 
        public Dictionary<string, string> GetSection(string sectionPath)
        {
            // Sections are parsed once; later calls return the same dictionary object, so caller
            // edits to it are what Save writes out.
            if (customSettings.ContainsKey(sectionPath))
                return customSettings[sectionPath];

            // Returns null, and caches nothing, when the path does not exist.
            XmlNode sectionNode = GetNodeWithPath(sectionPath);
            if (sectionNode == null)
                return null;

            Dictionary<string, string> section = new Dictionary<string, string>();

            // Iterate through the nodes of this section
            foreach (XmlNode node in sectionNode.ChildNodes)
            {
                // Verify that the current nodo is an "add" node
                if (node.Name != "add") continue;
                // Find in the attributes collection the key and value
                //    attributes and get their values
                string key = null;
                // Only "add" elements with both key and value attributes are kept; a duplicate key
                // throws from Add.
                string value = null;
                foreach (XmlNode attrib in node.Attributes)
                {
                    if (attrib.Name == "key") key = attrib.Value;
                    if (attrib.Name == "value") value = attrib.Value;
                }
                // Check that we have a valid key/value pair
                if (key != null && value != null)
                    // If so, add the key-value pair to the dictionary
                    section.Add(key, value);
            }
            // Return the generated dictionary
            customSettings.Add(sectionPath, section);
            return section;
        }

        // *********************************************************************
        //  GetNodeWithPath method
        //
        /// <summary>
        /// Returns the node specified in the path parameter
        /// </summary>
        /// <param name="pathName">Node path</param>
        /// <returns>XML Node</returns>
        private XmlNode GetNodeWithPath(string pathName)
        {
            // Section paths are slash-separated and relative to the first "configuration" element,
            // e.g. "logSettings" or "a/b".
            XmlNode nodeConfiguration = configXml.GetElementsByTagName("configuration").Item(0);
            foreach (string path in pathName.Split('/'))
            {
                nodeConfiguration = GetFirstChildNode(nodeConfiguration, path);
                if (nodeConfiguration == null) return null;
            }
            return nodeConfiguration;
        }

        // *********************************************************************
        //  GetFirstChildNode method
        //
        /// <summary>
        /// Gets the first child node with the specified name
        /// </summary>
        /// <param name="nodeSection">section node from witch to search</param>
        /// <param name="name">Name of the node</param>
        /// <returns></returns>
        private XmlNode GetFirstChildNode(XmlNode nodeSection, string name)
        {
            // Verify if there are nodes
            if (!nodeSection.HasChildNodes)
                return null;
            // try to get the first node with the specified name
            foreach (XmlNode node in nodeSection.ChildNodes)
            {
                if (node.Name == name)
                    return node;
            }
            // Return null if there is no node with the specified name.
            return null;
        }

        /// <summary>
        /// Writes back to the file this instance was loaded from.
        /// </summary>
        public virtual void Save()
        {
            SaveTo(configFileFullName);
        }
        /// <summary>
        /// Save the modified settings into XML format in the specified path
        /// </summary>
        /// <param name="fileFullName">Path where to write the file</param>
        /// 
        public virtual void SaveTo(string fileFullName)
        {
            // Each cached section is rewritten: new "add" elements are inserted where the old
            // first one stood, then the old ones are removed, keeping other child nodes in place.
            foreach (KeyValuePair<string, Dictionary<string, string>> pairs in customSettings)
            {
                XmlNode nodeSection = GetNodeWithPath(pairs.Key);
                var childNodes = new List<XmlNode>();
                foreach (XmlNode node in nodeSection)
                    if (node.Name == "add")
                        childNodes.Add(node);

                XmlNode insertBefore = null;
                if (childNodes.Count > 0)
                    insertBefore = childNodes[0];

                foreach (KeyValuePair<string, string> pair in pairs.Value)
                {
                    XmlElement node = configXml.CreateElement("add");
                    node.SetAttribute("key", pair.Key);
                    node.SetAttribute("value", pair.Value);

                    if (insertBefore != null)
                        nodeSection.InsertBefore(node, insertBefore);
                    else
                        nodeSection.AppendChild(node);
                }
                // Removal happens after insertion so the insert position stays valid while the new
                // nodes are added.
                foreach (XmlNode node in childNodes)
                    nodeSection.RemoveChild(node);
            }

            // Set only just before saving, so whitespace read at load time is not kept; this
            // affects only how the output is written.
            configXml.PreserveWhitespace = true;
            configXml.Save(fileFullName);
        }
    }
}
