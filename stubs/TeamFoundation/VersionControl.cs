// Stand-in for the Team Foundation Server 2010 version control client: the server's $/ tree is the
// folder tree/ of the data folder (TFS_STORE), its workspaces are kept in server.xml. Not Microsoft's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.VersionControl.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.VersionControl.Common
{
    public static class VersionControlPath
    {
        /// <summary>"$/Web//src/" is "$/Web/src"; "$" is "$/".</summary>
        public static string Normalize(string path)
        {
            string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 1 ? "$/" : string.Join("/", parts);
        }

        public static string GetLocalPath(string folder, string serverItem)
        {
            return Path.Combine(folder, string.Join("/", serverItem.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Skip(1)));
        }
    }
}

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    /// <summary>
    /// The library's RecursionType also has None, which this stub lacks; here any value other than
    /// Full lists one level.
    /// </summary>
    public enum RecursionType { OneLevel, Full }

    /// <summary>
    /// The library's ItemType also has Any; this stub has only Folder and File.
    /// </summary>
    public enum ItemType { Folder, File }

    /// <summary>
    /// The library also has Cloak; this stub can only map.
    /// </summary>
    public enum WorkingFolderType { Map }

    /// <summary>
    /// The library's OperationStatus has many more members; this stub only ever reports Getting.
    /// </summary>
    public enum OperationStatus { Getting }

    /// <summary>The stand-in makes no pending changes and no check-ins.</summary>
    public enum ChangeType { }

    public enum WorkItemCheckinAction { }

    public class Item
    {
        internal Item(string serverItem, ItemType itemType)
        {
            ServerItem = serverItem;
            ItemType = itemType;
        }

        public string ServerItem { get; private set; }
        public ItemType ItemType { get; private set; }
    }

    public class WorkingFolder
    {
        public WorkingFolder(string serverItem, string localItem) : this(serverItem, localItem, WorkingFolderType.Map) { }

        public WorkingFolder(string serverItem, string localItem, WorkingFolderType type)
        {
            ServerItem = serverItem;
            LocalItem = localItem;
            Type = type;
        }

        public string ServerItem { get; private set; }
        public string LocalItem { get; private set; }
        public WorkingFolderType Type { get; private set; }
    }

    public class PendingChange
    {
        public ChangeType ChangeType { get; private set; }
        public string LocalItem { get; private set; }

        public static string GetLocalizedStringForChangeType(ChangeType changeType)
        {
            return changeType.ToString();
        }
    }

    public class Failure
    {
        public Failure(string message) { Message = message; }
        public string Message { get; private set; }
    }

    public class WorkItemCheckinInfo
    {
        public WorkItem WorkItem { get; private set; }
        public WorkItemCheckinAction CheckinAction { get; private set; }
    }

    public class GettingEventArgs : EventArgs
    {
        internal GettingEventArgs(string targetLocalItem, OperationStatus status)
        {
            TargetLocalItem = targetLocalItem;
            Status = status;
        }

        public string TargetLocalItem { get; private set; }
        public OperationStatus Status { get; private set; }
    }

    public class ExceptionEventArgs : EventArgs
    {
        internal ExceptionEventArgs(Failure failure) { Failure = failure; }
        /// <summary>
        /// Always null in this stub, which reports only a Failure, unlike the library, where a
        /// non-fatal error can carry an Exception instead.
        /// </summary>
        public Exception Exception { get; private set; }
        public Failure Failure { get; private set; }
    }

    public class PendingChangeEventArgs : EventArgs
    {
        public PendingChange PendingChange { get; private set; }
    }

    public class ProcessingChangeEventArgs : EventArgs
    {
        public PendingChange PendingChange { get; private set; }
    }

    public class ConflictEventArgs : EventArgs
    {
        public string Message { get; private set; }
    }

    public class WorkItemsUpdateEventArgs : EventArgs
    {
        public WorkItemCheckinInfo[] WorkItemInfo { get; private set; }
    }

    public delegate void GettingEventHandler(object sender, GettingEventArgs e);
    public delegate void ExceptionEventHandler(object sender, ExceptionEventArgs e);
    public delegate void PendingChangeEventHandler(object sender, PendingChangeEventArgs e);
    public delegate void ProcessingChangeEventHandler(object sender, ProcessingChangeEventArgs e);
    public delegate void ConflictEventHandler(object sender, ConflictEventArgs e);
    public delegate void BeforeWorkItemsUpdateEventHandler(object sender, WorkItemsUpdateEventArgs e);
    public delegate void AfterWorkItemsUpdatedEventHandler(object sender, WorkItemsUpdateEventArgs e);

    public class VersionControlServer
    {
        internal VersionControlServer(TeamFoundationServer server)
        {
            TeamFoundationServer = server;
        }

        public TeamFoundationServer TeamFoundationServer { get; private set; }

        public string AuthenticatedUser
        {
            get { return TeamFoundationServer.AuthenticatedUserName; }
        }

        public event GettingEventHandler Getting;
        public event ExceptionEventHandler NonFatalError;
        /// <summary>
        /// The stub never raises this event or the next four, since it makes no pending changes,
        /// check-ins or conflicts; the library raises them during those operations.
        /// </summary>
        public event PendingChangeEventHandler NewPendingChange;
        public event ProcessingChangeEventHandler BeforeCheckinPendingChange;
        public event ConflictEventHandler Conflict;
        public event BeforeWorkItemsUpdateEventHandler BeforeWorkItemsUpdate;
        public event AfterWorkItemsUpdatedEventHandler AfterWorkItemsUpdated;

        /// <summary>The item at the path, then its children one level down or all the way down.</summary>
        public Item[] GetItems(string path, RecursionType recursion)
        {
            string serverItem = VersionControlPath.Normalize(path);
            string local = VersionControlPath.GetLocalPath(ServerStore.Tree, serverItem);
            List<Item> items = new List<Item>();
            if (File.Exists(local)) items.Add(new Item(serverItem, ItemType.File));
            if (!Directory.Exists(local)) return items.ToArray();

            items.Add(new Item(serverItem, ItemType.Folder));
            SearchOption depth = recursion == RecursionType.Full ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            foreach (string entry in Directory.GetFileSystemEntries(local, "*", depth).OrderBy(e => e, StringComparer.Ordinal))
            {
                string child = VersionControlPath.Normalize(serverItem + "/" + entry.Substring(local.Length).Replace('\\', '/'));
                items.Add(new Item(child, Directory.Exists(entry) ? ItemType.Folder : ItemType.File));
            }
            return items.ToArray();
        }

        public Workspace CreateWorkspace(string name, string owner)
        {
            XDocument data = ServerStore.Load(TeamFoundationServer.Name);
            data.Root.Add(new XElement("workspace", new XAttribute("name", name), new XAttribute("owner", owner), new XAttribute("computer", Environment.MachineName)));
            ServerStore.Save(data);
            return new Workspace(this, name, owner, Environment.MachineName, new WorkingFolder[0]);
        }

        public Workspace GetWorkspace(string name, string owner)
        {
            Workspace workspace = QueryWorkspaces(name, owner, null).FirstOrDefault();
            if (workspace == null) throw new TeamFoundationServerException("The workspace " + name + ";" + owner + " does not exist.");
            return workspace;
        }

        /// <summary>The workspaces of that name, owner and computer; null matches any.</summary>
        public Workspace[] QueryWorkspaces(string name, string owner, string computer)
        {
            return ServerStore.Load(TeamFoundationServer.Name).Root.Elements("workspace")
                .Where(w => Matches(w, "name", name) && Matches(w, "owner", owner) && Matches(w, "computer", computer))
                .Select(w => new Workspace(this, (string)w.Attribute("name"), (string)w.Attribute("owner"), (string)w.Attribute("computer"),
                    w.Elements("mapping").Select(m => new WorkingFolder((string)m.Attribute("serverItem"), (string)m.Attribute("localItem"))).ToArray()))
                .ToArray();
        }

        internal static bool Matches(XElement element, string attribute, string value)
        {
            return value == null || value.Equals((string)element.Attribute(attribute), StringComparison.OrdinalIgnoreCase);
        }

        internal void OnGetting(GettingEventArgs e)
        {
            if (Getting != null) Getting(this, e);
        }

        internal void OnNonFatalError(ExceptionEventArgs e)
        {
            if (NonFatalError != null) NonFatalError(this, e);
        }
    }

    public class Workspace
    {
        internal Workspace(VersionControlServer server, string name, string owner, string computer, WorkingFolder[] folders)
        {
            VersionControlServer = server;
            Name = name;
            OwnerName = owner;
            Computer = computer;
            Folders = folders;
        }

        public VersionControlServer VersionControlServer { get; private set; }
        public string Name { get; private set; }
        public string OwnerName { get; private set; }
        public string Computer { get; private set; }
        public WorkingFolder[] Folders { get; private set; }

        /// <summary>
        /// The stub ignores newComment, unlike the library, which stores it as the workspace
        /// comment.
        /// </summary>
        public void Update(string newName, string newComment, WorkingFolder[] newMappings)
        {
            XDocument data = ServerStore.Load(VersionControlServer.TeamFoundationServer.Name);
            XElement workspace = Find(data);
            workspace.SetAttributeValue("name", newName);
            workspace.Elements("mapping").Remove();
            foreach (WorkingFolder folder in newMappings)
                workspace.Add(new XElement("mapping", new XAttribute("serverItem", folder.ServerItem), new XAttribute("localItem", folder.LocalItem)));
            ServerStore.Save(data);
            Name = newName;
            Folders = newMappings;
        }

        public void Delete()
        {
            XDocument data = ServerStore.Load(VersionControlServer.TeamFoundationServer.Name);
            Find(data).Remove();
            ServerStore.Save(data);
        }

        /// <summary>Copies the files of the server's tree under each mapping into its local folder.</summary>
        public void Get()
        {
            foreach (WorkingFolder folder in Folders)
            {
                string source = VersionControlPath.GetLocalPath(ServerStore.Tree, folder.ServerItem);
                if (!Directory.Exists(source))
                {
                    VersionControlServer.OnNonFatalError(new ExceptionEventArgs(new Failure(folder.ServerItem + " does not exist on the server.")));
                    continue;
                }
                foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(folder.LocalItem, file.Substring(source.Length).TrimStart('/', '\\'));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                    VersionControlServer.OnGetting(new GettingEventArgs(target, OperationStatus.Getting));
                }
            }
        }

        private XElement Find(XDocument data)
        {
            return data.Root.Elements("workspace").First(w => VersionControlServer.Matches(w, "name", Name) && VersionControlServer.Matches(w, "owner", OwnerName));
        }
    }
}
