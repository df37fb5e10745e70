// Stand-in for Team Foundation Server 2010: its data, kept in the folder named by the environment
// variable TFS_STORE (server.xml, and tree/ for the $/ tree). Read on each call, written back on each change.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.TeamFoundation
{
    public class TeamFoundationServerException : Exception
    {
        public TeamFoundationServerException(string message) : base(message) { }
    }
}

namespace Microsoft.TeamFoundation.Framework.Client
{
    public static class ServerStore
    {
        private static string Folder
        {
            get { return Environment.GetEnvironmentVariable("TFS_STORE") ?? string.Empty; }
        }

        public static string Tree
        {
            get { return Path.Combine(Folder, "tree"); }
        }

        private static string Data
        {
            get { return Path.Combine(Folder, "server.xml"); }
        }

        public static XDocument Load(string url)
        {
            if (Folder == string.Empty || !File.Exists(Data))
                throw new TeamFoundationServerException("Unable to connect to the Team Foundation Server " + url + ".");
            return XDocument.Load(Data);
        }

        public static void Save(XDocument data)
        {
            data.Save(Data);
        }

        public static XElement Project(XDocument data, string name)
        {
            XElement project = data.Root.Elements("project").FirstOrDefault(p => string.Equals((string)p.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
            if (project == null) throw new TeamFoundationServerException("The team project " + name + " does not exist.");
            return project;
        }
    }
}
