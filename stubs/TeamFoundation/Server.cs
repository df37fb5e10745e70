// Stand-in for the Team Foundation Server 2010 identity and structure services: users, team project
// groups and their members are read from and written to server.xml in the data folder (TFS_STORE).
// Not Microsoft's code.
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.HyperLinkService.Client;

namespace Microsoft.TeamFoundation.Framework.Common
{
    /// <summary>
    /// Only two factors exist here; the real enum also has others, such as DistinguishedName.
    /// </summary>
    public enum SearchFactor { Sid, AccountName }
}

namespace Microsoft.TeamFoundation.HyperLinkService.Client
{
    /// <summary>The vstfs:/// link of a team project.</summary>
    public static class ArtifactLink
    {
        private const string TeamProject = "vstfs:///Classification/TeamProject/";

        public static string FromProjectName(string name)
        {
            // Real team project links end in the project's GUID. Here they end in the name, so
            // ToProjectName can read the name straight back.
            return TeamProject + name;
        }

        public static string ToProjectName(string uri)
        {
            if (!uri.StartsWith(TeamProject)) throw new TeamFoundationServerException("Not a team project: " + uri);
            return uri.Substring(TeamProject.Length);
        }
    }
}

namespace Microsoft.TeamFoundation.Server
{
    public class ProjectInfo
    {
        public string Name { get; internal set; }
        public string Uri { get; internal set; }
    }

    /// <summary>A user (Sid from server.xml) or a team project group (Sid "[Project]\Group").</summary>
    public class Identity
    {
        public string Sid { get; internal set; }
        public string AccountName { get; internal set; }
        public string DisplayName { get; internal set; }
        /// <summary>A group's members, by Sid.</summary>
        public string[] Members { get; internal set; }
    }

    public interface ICommonStructureService
    {
        ProjectInfo GetProjectFromName(string projectName);
    }

    public interface IGroupSecurityService
    {
        Identity[] ListApplicationGroups(string projectUri);
        Identity ReadIdentity(SearchFactor factor, string factorValue);
        void AddMemberToApplicationGroup(string groupSid, string identitySid);
        void RemoveMemberFromApplicationGroup(string groupSid, string identitySid);
    }

    internal class CommonStructureService : ICommonStructureService
    {
        private readonly TeamFoundationServer server;

        internal CommonStructureService(TeamFoundationServer server)
        {
            this.server = server;
        }

        public ProjectInfo GetProjectFromName(string projectName)
        {
            string name = (string)ServerStore.Project(ServerStore.Load(server.Name), projectName).Attribute("name");
            return new ProjectInfo { Name = name, Uri = ArtifactLink.FromProjectName(name) };
        }
    }

    internal class GroupSecurityService : IGroupSecurityService
    {
        private readonly TeamFoundationServer server;

        internal GroupSecurityService(TeamFoundationServer server)
        {
            this.server = server;
        }

        public Identity[] ListApplicationGroups(string projectUri)
        {
            XElement project = ServerStore.Project(ServerStore.Load(server.Name), ArtifactLink.ToProjectName(projectUri));
            // Groups come back with Members filled in. The real service lists groups without their
            // membership, which has to be read separately.
            return project.Elements("group").Select(g => new Identity
            {
                Sid = GroupSid(g),
                AccountName = GroupSid(g),
                DisplayName = (string)g.Attribute("name"),
                Members = g.Elements("member").Select(m => m.Value).ToArray()
            }).ToArray();
        }

        public Identity ReadIdentity(SearchFactor factor, string factorValue)
        {
            // Only users are searched, so a group Sid gives null and Members is always empty. The
            // real service also reads groups and can return their members.
            XElement user = ServerStore.Load(server.Name).Root.Elements("user")
                .FirstOrDefault(u => factorValue.Equals((string)u.Attribute(factor == SearchFactor.Sid ? "sid" : "account"), StringComparison.OrdinalIgnoreCase));
            if (user == null) return null;
            return new Identity { Sid = (string)user.Attribute("sid"), AccountName = (string)user.Attribute("account"), DisplayName = (string)user.Attribute("name"), Members = new string[0] };
        }

        public void AddMemberToApplicationGroup(string groupSid, string identitySid)
        {
            XDocument data = ServerStore.Load(server.Name);
            XElement group = Group(data, groupSid);
            if (!group.Elements("member").Any(m => m.Value == identitySid))
                group.Add(new XElement("member", identitySid));
            ServerStore.Save(data);
        }

        public void RemoveMemberFromApplicationGroup(string groupSid, string identitySid)
        {
            XDocument data = ServerStore.Load(server.Name);
            Group(data, groupSid).Elements("member").Where(m => m.Value == identitySid).Remove();
            ServerStore.Save(data);
        }

        private static XElement Group(XDocument data, string groupSid)
        {
            XElement group = data.Root.Elements("project").Elements("group").FirstOrDefault(g => GroupSid(g) == groupSid);
            if (group == null) throw new TeamFoundationServerException("The group " + groupSid + " does not exist.");
            return group;
        }

        private static string GroupSid(XElement group)
        {
            return "[" + (string)group.Parent.Attribute("name") + "]\\" + (string)group.Attribute("name");
        }
    }
}
