/*
 * Exposes a TFS server as a PowerShell drive whose paths are read as commands: the first segment
 * below the root picks work items, source control, team projects, builds or project members, and
 * later segments narrow the query. NewDrive connects, authenticates and stores the drive in a
 * static field that ItemExists, IsPathValide and GetChildItems then read and update, including the
 * current project name. GetChildItems validates the path, splits it into segments, queries the
 * server through the PsService and PsMethode helpers, converts the results into Structure objects
 * and writes them as one item. ItemExists also stores the source control path that
 * ConvertItemsToList later uses to mark the current folder.
 */
namespace PowerShell.Host.PsTFS.CdmLet
{
    #region Using directives
    using Microsoft.TeamFoundation.VersionControl.Client;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management.Automation;
    using System.Management.Automation.Provider;
    using System.Security;
    using System.Management.Automation.Runspaces;
    using System.Drawing;
    using Microsoft.TeamFoundation.WorkItemTracking.Controls;
    using System.Windows.Forms;
    using Microsoft.TeamFoundation.Client;
    using Microsoft.TeamFoundation.WorkItemTracking.Client;
    using Microsoft.TeamFoundation.HyperLinkService.Client;
    using Microsoft.TeamFoundation.Framework.Client;
    using Microsoft.TeamFoundation.Build.Client;
    using Microsoft.TeamFoundation.Framework.Common;
    using PowerShell.Host.PsTFS.CdmLet.PsObject;
    using System.Security.Principal;

    #endregion

    /// <summary>
    /// Registered with PowerShell under the name TFSProvider, declaring no optional capabilities
    /// such as filtering or credentials.
    /// </summary>
    [CmdletProvider("TFSProvider", ProviderCapabilities.None)]
    public class TFSProvider : NavigationCmdletProvider
    {
        /// <summary>
        /// Drive shared by every instance of the provider. NewDrive sets it to the newest drive and
        /// ItemExists resets it to the drive of the path being checked. The project name stored on
        /// it steers every query in GetChildItems.
        /// </summary>
        public static TFSDriveInfo s_TFSDriveInfo = null;
        /// <summary>
        /// TFS server path for the path last checked by ItemExists. It is set only there, so
        /// ConvertItemsToList compares item names with the folder from the latest ItemExists call,
        /// not with anything GetChildItems computes.
        /// </summary>
        public static string s_root = null;
        /// <summary>
        /// Root segments accepted under the drive. IsPathValide builds it on its first call on this
        /// instance and keeps it afterwards. GetChildItems writes it when no known root matches.
        /// </summary>
        private List<StructureBase> listPathValide = null;

        public TFSProvider() : base () { }

        #region Overrides cmdlet

        /// <summary>
        /// Only warns and echoes the path back as a container item; nothing is sent to the server.
        /// </summary>
        protected override void SetItem(
        string path, object values)
        {
            WriteWarning("SetItem");
            WriteItemObject(path, path, true);
        }

        protected override bool ItemExists(string path)
        { 
            // An empty path reports false before the shared drive or s_root is touched.
            if (String.IsNullOrEmpty(path)) return false;
            // Refreshing the shared drive and s_root here is a side effect that later
            // GetChildItems and ConvertItemsToList calls depend on.
            s_TFSDriveInfo = (TFSDriveInfo)PSDriveInfo;
            s_root = GetPathTFS(path);
            return IsPathValide(path);
        }

        /// <summary>
        /// Applies the same rule as ItemExists, without refreshing the shared drive or s_root.
        /// </summary>
        protected override bool IsValidPath(string path)
        {
            return IsPathValide(path);
        }

        /// <summary>
        /// Reads the path as a command and writes the whole result as a single item, a list or one
        /// work item, rather than one item per child.
        /// </summary>
        protected override void GetChildItems(
            string path,
            bool recurse)
        {
            // Besides rejecting unknown paths, this call fills listPathValide on first use, which
            // the final branch writes.
            if (!IsPathValide(path)) return;

            TeamFoundationServer tfs = ((TFSDriveInfo)PSDriveInfo).TFS;
            WorkItemStore wis = PsService.WIS(tfs);

            string workPath = GetWorkPath(path);
            // The work path is split on '\', so "WI\TYPE\Bug" gives com1 "WI", com2 "TYPE", com3
            // "Bug".
            string[] cmds = workPath.Split('\\');
            // Missing segments become empty strings, so the comparisons below never see null.
            string com1 = cmds[0] != null ? cmds[0] : string.Empty;
            string com2 = cmds.Length > 1 ? cmds[1] : string.Empty;
            string com3 = cmds.Length > 2 ? cmds[2] : string.Empty;
            string com4 = cmds.Length > 3 ? cmds[3] : string.Empty;
            string com5 = cmds.Length > 4 ? cmds[4] : string.Empty;
            string com6 = cmds.Length > 5 ? cmds[5] : string.Empty;


            // When the second segment names a project, that project becomes the drive's current
            // one and the segments after it move up two places, dropping the first.
            // "TP\Proj\WI\42" becomes com1 "WI", com2 "42".
            if (IsProjectValide(com2))
            {
                s_TFSDriveInfo.ProjectName = com2;
                com1 = com3;
                com2 = com4;
                com3 = com5;
                com4 = com6;
            }

            // The work item branch accepts a numeric id, TYPE, State, or nothing further.
            if ("WORKITEM".Equals(com1,StringComparison.OrdinalIgnoreCase) || "WI".Equals(com1, StringComparison.OrdinalIgnoreCase))
            {
                int id = 0;
                // A numeric second segment returns that single work item instead of a list.
                if (int.TryParse(com2, out id))
                {
                    WorkItem wi = wis.GetWorkItem(id);
                    WriteItemObject(wi, path, true);
                }
                else 
                {
                    if("TYPE".Equals(com2, StringComparison.OrdinalIgnoreCase))
                    {
                        // With a type name, the query filters by type and, when a project is
                        // current, by project too.
                        if(com3 != string.Empty)
                        {
                            Dictionary<string, object> queryParams = new Dictionary<string, object>();
                            queryParams.Add("project", s_TFSDriveInfo.ProjectName);
                            queryParams.Add("type", com3);
                            // The WHERE clause is built from parts. With project "P" it reads
                            // "where [System.TeamProject] = @project AND [System.WorkitemType] =
                            // @type". With no project it is only the type test. The project
                            // parameter is added either way.
                            string queryPj = s_TFSDriveInfo.ProjectName != string.Empty ? " where [System.TeamProject] = @project" : string.Empty;
                            queryPj = queryPj != string.Empty ? queryPj + " AND [System.WorkitemType] = @type" : " where [System.WorkitemType] = @type";
                            WorkItemCollection wiCollec = wis.Query("Select [System.ID] from WorkItem " + queryPj, queryParams);
                            List<StructureWorkitem> listWI = ConvertItemsToWI(wiCollec,false);
                            WriteItemObject(listWI, path, true);
                        }
                        else
                        {
                            // With no type name, the type names themselves are listed.
                            List<StructureWorkitemType> listWIType = new List<StructureWorkitemType>();
                            VersionControlServer vc = PsService.VCS(tfs);
                            if (s_TFSDriveInfo.ProjectName == string.Empty)
                            {
                                ProjectCollection projectCollection = wis.Projects;

                                // Across all projects, names are merged so a type present in
                                // several projects, such as Bug, appears once.
                                foreach (Project projet in projectCollection)
                                {
                                    WorkItemTypeCollection workitTypeCollection = projet.WorkItemTypes;
                                    foreach (WorkItemType wit in workitTypeCollection)
                                    {
                                        if (listWIType.Where(u => u.Name == wit.Name).ToList().Count == 0)
                                        {
                                            StructureWorkitemType structWIT = new StructureWorkitemType()
                                            {
                                                Name = wit.Name
                                            };
                                            listWIType.Add(structWIT);
                                        }

                                    }
                                }
                            }
                            else
                            {
                                // The projects collection is indexed by the current project's
                                // name.
                                WorkItemTypeCollection workitTypeCollection = wis.Projects[s_TFSDriveInfo.ProjectName].WorkItemTypes;
                                foreach (WorkItemType wit in workitTypeCollection)
                                    listWIType.Add(new StructureWorkitemType()
                                    {
                                        Name = wit.Name
                                    });
                            }
                            WriteItemObject(listWIType, path, true);                            
                        }                        
                    }
                    else if ("State".Equals(com2, StringComparison.OrdinalIgnoreCase))
                    {
                        // Same shape as the type branch, filtering on [System.State] instead.
                        if (com3 != string.Empty)
                        {
                            Dictionary<string, object> queryParams = new Dictionary<string, object>();
                            queryParams.Add("project", s_TFSDriveInfo.ProjectName);
                            queryParams.Add("state", com3);
                            string queryPj = s_TFSDriveInfo.ProjectName != string.Empty ? " where [System.TeamProject] = @project" : string.Empty;
                            queryPj = queryPj != string.Empty ? queryPj + " AND [System.State] = @state" : " where [System.State] = @state";
                            WorkItemCollection wiCollec = wis.Query("Select [System.ID] from WorkItem " + queryPj, queryParams);
                            List<StructureWorkitem> listWI = ConvertItemsToWI(wiCollec,false);
                            WriteItemObject(listWI, path, true);
                        }
                        else
                        {
                            List<string> listState = new List<string>();
                            VersionControlServer vc = PsService.VCS(tfs);
                            if (s_TFSDriveInfo.ProjectName == string.Empty)
                            {
                                ProjectCollection projectCollection = wis.Projects;

                                foreach (Project projet in projectCollection)
                                {
                                    WorkItemTypeCollection workitTypeCollection = projet.WorkItemTypes;
                                    foreach (WorkItemType wit in workitTypeCollection)
                                    {
                                        // Each type's State field lists its allowed values. These
                                        // are merged without duplicates, so Active allowed by two
                                        // types appears once.
                                        AllowedValuesCollection allowedValues = wit.FieldDefinitions["State"].AllowedValues;
                                        foreach (string state in allowedValues)
                                            if(!listState.Contains(state))
                                                listState.Add(state);
                                    }
                                }
                            }
                            else
                            {
                                WorkItemTypeCollection workitTypeCollection = wis.Projects[s_TFSDriveInfo.ProjectName].WorkItemTypes;
                                foreach (WorkItemType wit in workitTypeCollection)
                                {
                                    AllowedValuesCollection allowedValues = wit.FieldDefinitions["State"].AllowedValues;
                                    foreach (string state in allowedValues)
                                         if(!listState.Contains(state))
                                             listState.Add(state);
                                }
                            }
                            WriteItemObject(listState, path, true);
                        }
                    }
                    else 
                    {
                        // With no sub-command, every work item of the current project, or of the
                        // server when no project is set, is listed after the two header rows that
                        // ConvertItemsToWI adds.
                        Dictionary<string, object> queryParams = new Dictionary<string, object>();
                        queryParams.Add("project", s_TFSDriveInfo.ProjectName);
                        string queryPj = s_TFSDriveInfo.ProjectName != string.Empty ? " where [System.TeamProject] = @project" : string.Empty;
                        WorkItemCollection wiCollec = wis.Query("Select [System.ID] from WorkItem " + queryPj, queryParams);
                        List<StructureWorkitem> listWI = ConvertItemsToWI(wiCollec,true);
                        WriteItemObject(listWI, path, true);
                    }
                }
            }
            else if ("SOURCECONTROL".Equals(com1, StringComparison.OrdinalIgnoreCase) || "SC".Equals(com1, StringComparison.OrdinalIgnoreCase))
            {
                // The recurse switch chooses a full recursive listing or one level below the
                // folder.
                List<StructureSC> structSC = ConvertItemsToList(
                    PsMethode.GetElementsByPath(GetPathTFS(path),recurse ? RecursionType.Full: RecursionType.OneLevel, ((TFSDriveInfo)PSDriveInfo).TFS));
                WriteItemObject(structSC, path, true);
            }
            else if ("TEAMPROJECT".Equals(com1, StringComparison.OrdinalIgnoreCase) || "TP".Equals(com1, StringComparison.OrdinalIgnoreCase))
            {
                // Lists the project names on the server.
                ProjectCollection pc = wis.Projects;
                List<StructureProject> structProjet = GetElementsByProject(pc);
                WriteItemObject(structProjet, path, true);
            }
            else if ("BUILD".Equals(com1, StringComparison.OrdinalIgnoreCase) || "BL".Equals(com1, StringComparison.OrdinalIgnoreCase))
            {
                if ("STATUS".Equals(com2, StringComparison.OrdinalIgnoreCase) || "ST".Equals(com2, StringComparison.OrdinalIgnoreCase))
                {
                    // These names match BuildStatus members, so Enum.Parse below accepts them.
                    List<string> lStates = new List<string>();
                    lStates.Add("Failed");
                    lStates.Add("InProgress");
                    lStates.Add("NotStarted");
                    lStates.Add("PartiallySucceeded");
                    lStates.Add("Stopped");
                    lStates.Add("Succeeded");
                    // Contains is case-sensitive, so com3 must match one of these spellings
                    // exactly to filter. Any other value, an empty one included, returns the list
                    // of names.
                    if (lStates.Contains(com3))
                    {
                        IBuildServer service = PsService.IBS(tfs);
                        IBuildDetail[] listBuild = service.QueryBuilds(s_TFSDriveInfo.ProjectName);
                        List<StructureBuild> structBuilds = new List<StructureBuild>();

                        List<StructureBuild> sb = ConvertItemsToBuild(listBuild);
                        foreach (StructureBuild build in sb)
                        {
                            // Enum.Parse is told to ignore case, and the value is the same on
                            // every pass of the loop.
                            BuildStatus bs = (BuildStatus)Enum.Parse(typeof(BuildStatus), com3, true);
                            if (build.Status == bs)
                            {
                                structBuilds.Add(build);
                            }
                        }
                        WriteItemObject(structBuilds, path, true);
                    }
                    else
                    { 
                        WriteItemObject(lStates, path, true);
                    }
                }
                else
                {
                    // Without STATUS, every build of the current project is listed.
                    IBuildServer service = PsService.IBS(tfs);
                    IBuildDetail[] listBuild = service.QueryBuilds(s_TFSDriveInfo.ProjectName);
                    List<StructureBuild> sb = ConvertItemsToBuild(listBuild);
                    WriteItemObject(sb, path, true);
                }
            }
            else if ("MEMBERSPROJECT".Equals(com1, StringComparison.OrdinalIgnoreCase) || "MP".Equals(com1, StringComparison.OrdinalIgnoreCase))
            {
                // A second segment picks one group by display name and lists its members.
                // Otherwise the groups are listed.
                List<PsGroups> lg = PsMethode.GetMembersProject(tfs, s_TFSDriveInfo.ProjectName);
                if (!String.IsNullOrEmpty(com2))
                {
                    List<PsMember> lm = GetMembers(lg, com2);
                    WriteItemObject(lm, path, true);
                }
                else
                {
                    WriteItemObject(lg, path, true);
                }
            }
            else
            {
                // Paths that passed validation but match no branch, such as DC or the drive root
                // itself, list the accepted root segments.
                WriteItemObject(listPathValide, path, true);
            }
        }
        
        /// <summary>
        /// Writes the path itself as the only name, whatever returnContainers asks for.
        /// </summary>
        protected override void GetChildNames(string path
            , ReturnContainers returnContainers)
        {
            WriteItemObject(path, path, true);
        }

        protected override bool HasChildItems(string path)
        {
            // The test is a substring match ignoring case, so any path containing the letters "sc"
            // takes this branch and queries source control one level deep.
            if ((path.IndexOf("SourceControl", StringComparison.OrdinalIgnoreCase) != -1)
                || path.IndexOf("SC", StringComparison.OrdinalIgnoreCase) != -1)
            {
                Item[] listItem = PsMethode.GetElementsByPath(GetPathTFS(path), RecursionType.OneLevel, ((TFSDriveInfo)PSDriveInfo).TFS);
                return listItem.Length > 0;
            }
            return false;
        }

        protected override void NewItem(string path, string type, object newItemValue)
        {
        }

        protected override PSDriveInfo RemoveDrive(PSDriveInfo drive )
        {
            // A null drive is reported as an error record, and null is returned.
            if (drive == null) {
                WriteError(new ErrorRecord(
                    new ArgumentNullException("drive"),
                    "NullDrive",
                    ErrorCategory.InvalidArgument,
                    drive));

                return null;
            }

            // A drive that is not a TFSDriveInfo is returned as null without an error record.
            TFSDriveInfo tfsdrive = drive as TFSDriveInfo;
            if (tfsdrive == null)
            {
                return null;
            }
            // Closes the server connection held by the drive before handing it back.
            tfsdrive.TFS.Dispose();

            return tfsdrive;
        }


        protected override PSDriveInfo NewDrive(PSDriveInfo drive)
        {
            // A null drive or an empty root is reported as an error record, and null is returned,
            // so no drive is created.
            if (drive == null)
            {
                WriteError(new ErrorRecord(
                    new ArgumentNullException("drive"),
                    "NullDrive",
                    ErrorCategory.InvalidArgument,
                    null));

                return null;
            }

            if (string.IsNullOrEmpty(drive.Root))
            {
                WriteError(new ErrorRecord(
                    new ArgumentException("drive.Root"),
                    "NoRoot",
                    ErrorCategory.InvalidArgument,
                    drive));

                return null;
            }

            TFSDriveInfo tfsdrive = new TFSDriveInfo(drive);
            TeamFoundationServer tfs = null;
            // A root "server|project" opens the drive on that project. A root with more than one
            // '|' yields null without an error record.
            if (drive.Root.IndexOf("|") != -1)
            {
                string[] args = drive.Root.Split('|');
                if (args.Length != 2) return null;
                tfs = new TeamFoundationServer(args[0], new UICredentialsProvider());
                tfsdrive.ProjectName = args[1];
            }
            else
            {
                // A plain root opens the drive with no current project, which GetChildItems treats
                // as server-wide.
                tfs = new TeamFoundationServer(drive.Root, new UICredentialsProvider());
                tfsdrive.ProjectName = string.Empty;
            }
            // UICredentialsProvider lets the connection ask the user for credentials in a dialog
            // when needed.
            tfs.Authenticate();
            tfsdrive.TFS = tfs;
            // The newest drive becomes the shared one for every provider instance.
            s_TFSDriveInfo = tfsdrive;
            return tfsdrive;
        }
      
        protected override void GetItem (string path)
        {
        }
        
        /// <summary>
        /// Every path counts as a container, so PowerShell always allows navigating into it.
        /// </summary>
        protected override bool IsItemContainer (string path)
        {
            return true;
        }
        #endregion

        #region Private methode

        /// <summary>
        /// Maps a provider path to a TFS server path under "$/", prefixed with the current project
        /// folder. It reads the shared drive, so a drive must already be set.
        /// </summary>
        private static string GetPathTFS(string folder) 
        {
            
            string path = string.Empty;
            string projectFolder = s_TFSDriveInfo.ProjectName != string.Empty ? s_TFSDriveInfo.ProjectName + "/" : string.Empty;
            // The folder is wrapped in '/' so a marker at either end still has slashes around it.
            folder = "/" + folder.Replace("\\", "/") + "/";
            // Everything after the last /SOURCECONTROL/ or /SC/ marker is kept, compared
            // case-insensitively through ToUpper. The offsets 14 and 3 start the kept part at the
            // marker's closing slash. For "srv\SC" with project "P", the folder is "/srv/SC/", the
            // kept part "/" trims to empty, and the result is "$/P/".
            if (folder.ToUpper().LastIndexOf("/SOURCECONTROL/") != -1)
                path = "$/" + projectFolder + folder.Substring(folder.ToUpper().LastIndexOf("/SOURCECONTROL/") + 14).TrimEnd('/');
            else
                path = "$/" + projectFolder + folder.Substring(folder.ToUpper().LastIndexOf("/SC/") + 3).TrimEnd('/');
            return path;
        }

        /// <summary>The path below the drive root, with '\' between its parts.</summary>
        private string GetWorkPath(string path)
        {
            return path.Replace("/", "\\").Replace(PSDriveInfo.Root.Replace("/", "\\") + "\\", "");
        }

        private bool IsPathValide(string path)
        {
            string workPath = GetWorkPath(path);
            // The list is built only once, so the project seen on the first call decides which
            // roots are offered.
            if (listPathValide == null)
            {
                listPathValide = new List<StructureBase>();
                StructureBase wiPath = new StructureBase() { Alias = "WI", Element = "WORKITEM" };
                StructureBase scPath = new StructureBase() { Alias = "SC", Element = "SOURCECONTROL" };
                listPathValide.Add(wiPath);
                listPathValide.Add(scPath);

                string[] cmds = workPath.Split('\\');
                string com1 = cmds[0] != null ? cmds[0] : string.Empty;
                string com2 = cmds.Length > 1 ? cmds[1] : string.Empty;


                // A second segment naming a project sets it as current. Otherwise the project
                // after '|' in the root is used, or none.
                if (IsProjectValide(com2))
                {
                    // Writes to the shared drive, which NewDrive or ItemExists must have set
                    // beforehand.
                    s_TFSDriveInfo.ProjectName = com2;
                }
                else
                {
                    s_TFSDriveInfo.ProjectName = PSDriveInfo.Root.IndexOf("|") != -1 ? PSDriveInfo.Root.Split('|')[1] : string.Empty;
                }

                // With a current project, member, document and build roots are offered. Without
                // one, only the team project root is added.
                if (!String.IsNullOrEmpty(s_TFSDriveInfo.ProjectName))
                {
                    StructureBase mePath = new StructureBase() { Alias = "MP", Element = "MEMBERSPROJECT" };
                    StructureBase dcPath = new StructureBase() { Alias = "DC", Element = "DOCUMENTS" };
                    StructureBase buPath = new StructureBase() { Alias = "BL", Element = "BUILD" };
                    
                    listPathValide.Add(mePath);
                    listPathValide.Add(dcPath);
                    listPathValide.Add(buPath);
                }
                else
                {
                    StructureBase tpPath = new StructureBase() { Alias = "TP", Element = "TEAMPROJECT" };
                    listPathValide.Add(tpPath);
                }
            }

            // Matching is a case-insensitive substring test anywhere in the work path, so "WI\42"
            // passes through "WI", and so does any path containing those letters.
            foreach (StructureBase sb in listPathValide)
            {
                if (workPath.IndexOf(sb.Alias, StringComparison.OrdinalIgnoreCase) != -1)
                    return true;
                if (workPath.IndexOf(sb.Element, StringComparison.OrdinalIgnoreCase) != -1)
                    return true;

            }

            // The empty alias accepts an empty work path. The root test accepts the drive root
            // itself, ignoring trailing separators. TP and TEAMPROJECT are accepted even when the
            // list was built for a project.
            StructureBase serverPath = new StructureBase() { Alias = "", Element = PSDriveInfo.Root };
            if (workPath.Equals(serverPath.Alias, StringComparison.OrdinalIgnoreCase))
                return true;
            else if (path.TrimEnd('/', '\\').Equals(serverPath.Element, StringComparison.OrdinalIgnoreCase))
                return true;
            else if (workPath.IndexOf("TP", StringComparison.OrdinalIgnoreCase) != -1 || workPath.IndexOf("TEAMPROJECT", StringComparison.OrdinalIgnoreCase) != -1)
                return true;

            return false;
        }

        /// <summary>
        /// Copies agent name, definition name, finish data, number, server name and status from
        /// each build into a StructureBuild, in the server's order. It writes a fixed line to the
        /// console on each call.
        /// </summary>
        private List<StructureBuild> ConvertItemsToBuild(IBuildDetail[] listBuild)
        {
            List<StructureBuild> sb = new List<StructureBuild>();
            Console.WriteLine("STATUS");
            foreach (IBuildDetail b in listBuild)
            {
                StructureBuild build = new StructureBuild();
                build.Agent = b.BuildAgent.Name;
                build.Definition = b.BuildDefinition.Name;
                build.Finished = b.BuildFinished;
                build.FinishTime = b.FinishTime;
                build.Number = b.BuildNumber;
                build.Server = b.BuildServer.TeamFoundationServer.Name;
                build.Status = b.Status;
                sb.Add(build);
            }
            return sb;
        }

        private List<StructureSC> ConvertItemsToList(Item[] items)
        {
            List<StructureSC> listStruct = new List<StructureSC>();
            foreach (Item i in items)
            {
                // Only the last segment of each server path is shown as the item's name.
                string item = i.ServerItem.Substring(i.ServerItem.LastIndexOf("/") + 1);
                string lastSC = s_root.Substring(s_root.LastIndexOf("/") + 1);
                // The one-level query also returns the folder itself, whose name equals the last
                // segment of s_root. It is shown as "..", and every other entry is indented by two
                // spaces. For s_root "$/P/Src", the items "$/P/Src" and "$/P/Src/a.cs" give ".."
                // and "  a.cs".
                if (item.Equals(lastSC, StringComparison.OrdinalIgnoreCase))
                    item = "..";
                else
                    item = "  " + item;

                // An entry named like the current project is left out, so the project folder
                // itself is not listed.
                if (!item.Trim().Equals(s_TFSDriveInfo.ProjectName, StringComparison.OrdinalIgnoreCase))
                     listStruct.Add(new StructureSC() { Name = item , ItemType = i.ItemType });
            }
            return listStruct;
        }

        /// <summary>
        /// Shows the work item in an editable form inside a modal 800 by 600 window. The call
        /// blocks until the window closes, then disposes it.
        /// </summary>
        public void ShowWorkItem(WorkItem wi)
        {
            WorkItemFormControl wifc = new WorkItemFormControl();
            wifc.BackColor = SystemColors.Window;
            wifc.Item = wi;
            wifc.ReadOnly = false;
            Form form = new Form();
            Panel panel = new Panel();
            panel.Dock = DockStyle.Fill;
            form.Controls.Add(panel);
            form.Width = 800;
            form.Height = 600;
            panel.Controls.Add(wifc);
            form.ShowDialog();
            form.Dispose();
        }

        /// <summary>
        /// Returns the member list of the first group whose display name matches ignoring case, as
        /// the group's own list rather than a copy. If no group matches, it returns a new empty
        /// list.
        /// </summary>
        private List<PsMember> GetMembers(List<PsGroups> lg, string groupName)
        {
            List<PsMember> lm = new List<PsMember>();
            foreach (PsGroups group in lg)
            {
                if (group.DisplayName.Equals(groupName, StringComparison.OrdinalIgnoreCase))
                    return group.Members;
            }
            return lm;
        }

        /// <summary>
        /// Asks the server for its projects on every call and compares names ignoring case.
        /// GetChildItems and IsPathValide each call it once per path.
        /// </summary>
        private bool IsProjectValide(string projectName)
        {
            TeamFoundationServer tfs = ((TFSDriveInfo)PSDriveInfo).TFS;
            WorkItemStore wis = PsService.WIS(tfs);
            ProjectCollection projectCollection = wis.Projects;

            foreach (Project projet in projectCollection)
                if (projet.Name.Equals(projectName, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }
       
        /// <summary>
        /// The check is an exact match with default string equality, so case matters.
        /// </summary>
        public bool IsCommande(string commande, string[] commandes)
        {
            return commandes.Contains(commande);
        }

        /// <summary>
        /// Keeps only the name of each project, in the collection's order.
        /// </summary>
        private static List<StructureProject> GetElementsByProject(ProjectCollection pc)
        {
            List<StructureProject> listProjet = new List<StructureProject>();
            foreach (Project projet in pc)
            {
                listProjet.Add(new StructureProject{ Name = projet.Name});
            }
            return listProjet;
        }

        /// <summary>
        /// When entete is set, two rows with Id 0 titled "Type" and "State" come first, naming the
        /// sub-folders that GetChildItems accepts under the work item root.
        /// </summary>
        private List<StructureWorkitem> ConvertItemsToWI(WorkItemCollection wic, bool entete)
        {
            List<StructureWorkitem> sw = new List<StructureWorkitem>();
            if (entete)
            {
                sw.Add(new StructureWorkitem() { Id = 0, Title = "Type", Type="" });
                sw.Add(new StructureWorkitem() { Id = 0, Title = "State", Type = "" });
            }
            foreach (WorkItem wi in wic)
            {
                // Each work item supplies id, title, type name, state and reason.
                sw.Add(new StructureWorkitem() { Id = wi.Id, Title = wi.Title, Type = wi.Type.Name,State=wi.State,Reason=wi.Reason });
            }
            return sw;
        }
        #endregion
    }
}
