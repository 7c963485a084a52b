using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace BelvaTro.Server.Services
{
    /// <summary>
    /// The client file: the XML file named by the setting BELVATRO_CLIENTS, else Clients.xml beside
    /// the assembly. Each client element holds, in this order, id, user, password, defdb,
    /// application, clientcode and active.
    /// </summary>
    public class ClientFileManager
    {
        private static readonly ClientFileManager instance = new ClientFileManager();
        private readonly object fileLock = new object();
        private readonly string fileName;

        private ClientFileManager()
        {
            fileName = Environment.GetEnvironmentVariable("BELVATRO_CLIENTS")
                ?? Path.Combine(Path.GetDirectoryName(typeof(ClientFileManager).Assembly.Location), "Clients.xml");
        }

        public static ClientFileManager GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// The file as it stands now.
        /// </summary>
        public XmlDocument GetXML()
        {
            lock (fileLock)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                return doc;
            }
        }

        public int GetNodesCount(string xpath)
        {
            return GetXML().SelectNodes(xpath).Count;
        }

        /// <summary>
        /// Appends the element name with one child per value, in order, and saves the file.
        /// </summary>
        public void AddNode(string name, Dictionary<string, string> values)
        {
            lock (fileLock)
            {
                XmlDocument doc = GetXML();
                XmlElement node = doc.CreateElement(name);
                foreach (KeyValuePair<string, string> value in values)
                {
                    node.AppendChild(doc.CreateElement(value.Key)).InnerText = value.Value;
                }
                doc.DocumentElement.AppendChild(node);
                doc.Save(fileName);
            }
        }

        /// <summary>
        /// The client's entry, or null when the file has no client with that id.
        /// </summary>
        public XmlClientData GetClientInformation(int SOAID)
        {
            XmlNode client = GetClient(GetXML(), SOAID);
            if (client == null)
                return null;
            XmlClientData clientData = new XmlClientData();
            clientData.ClientCode = client["clientcode"].InnerText;
            clientData.DefDB = client["defdb"].InnerText;
            clientData.Application = client["application"].InnerText;
            clientData.Active = client["active"].InnerText == "y";
            return clientData;
        }

        public void SetRegistrationCode(int SOAID, string code)
        {
            lock (fileLock)
            {
                XmlDocument doc = GetXML();
                GetClient(doc, SOAID)["clientcode"].InnerText = code;
                doc.Save(fileName);
            }
        }

        private XmlNode GetClient(XmlDocument doc, int SOAID)
        {
            return doc.SelectSingleNode("descendant::client[id='" + SOAID + "']");
        }
    }
}
