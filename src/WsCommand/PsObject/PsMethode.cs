/*
 * Static helpers that the PsTFS commands call against one Team Foundation server. CreateProject
 * writes a project-creation settings XML file into the temp folder, runs devenv with the
 * File.BatchNewTeamProject command on it, and turns a non-zero exit into an exception carrying the
 * log that devenv was told to write. The group helpers list a project's application groups with
 * each member read by SID, and add or remove a member after resolving the group by display name
 * and the user by account name. GetLastVersion fetches a server path through a throwaway workspace
 * that it then deletes. The class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace PowerShell.Host.PsTFS.CdmLet.PsObject
{
    public class PsMethode
    {
        /// <summary>Visual Studio 2010's batch team project creation: devenv /command "File.BatchNewTeamProject settings".</summary>
        public static void CreateProject(string serverName, string logFolder, string projectName, string siteTitle, string siteDescription, string sccCreateType, string sccBranchFromPath, string processTemplateName)
        {
            // Every element below is put in this one namespace, so XLinq saves the file with it as
            // the default xmlns of the root and no prefixes.
            XNamespace ns = "ProjectCreationSettingsFileSchema.xsd";
            // One settings file per project name, for example %TEMP%\Mobile.xml, so a second call
            // for the same name overwrites the first file.
            string settings = Path.Combine(Path.GetTempPath(), projectName + ".xml");
            // ProjectSiteEnabled is always written as true; XLinq writes a bool as the lowercase
            // text "true".
            new XElement(ns + "Project",
                new XElement(ns + "TFSName", serverName),
                new XElement(ns + "LogFolder", logFolder),
                new XElement(ns + "ProjectName", projectName),
                new XElement(ns + "ProjectSiteEnabled", true),
                new XElement(ns + "ProjectSiteTitle", siteTitle),
                new XElement(ns + "ProjectSiteDescription", siteDescription),
                new XElement(ns + "SccCreateType", sccCreateType),
                new XElement(ns + "SccBranchFromPath", sccBranchFromPath),
                new XElement(ns + "ProcessTemplateName", processTemplateName)).Save(settings);

            // With UseShellExecute false, a bare "devenv" is looked up on PATH, which lets
            // whatever devenv comes first on PATH answer. The settings path sits inside the quoted
            // command argument, so spaces in the temp path stay part of it.
            Process devenv = Process.Start(new ProcessStartInfo("devenv", "/command \"File.BatchNewTeamProject " + settings + "\"") { UseShellExecute = false });
            // ExitCode may only be read once the process has exited, so the wait must come first.
            devenv.WaitForExit();
            // A failure message is the whole log found at LogFolder plus ProjectName.log, for
            // example logs\Mobile.log for project Mobile.
            if (devenv.ExitCode != 0)
                throw new InvalidOperationException(File.ReadAllText(Path.Combine(logFolder, projectName + ".log")));
        }

        public static Item[] GetElementsByPath(string path, RecursionType recursion, TeamFoundationServer tfs)
        {
            return PsService.VCS(tfs).GetItems(path, recursion);
        }

        /// <summary>
        /// Builds one PsGroups per application group of the project, keeping the order in which the
        /// server lists the groups; each member SID costs one ReadIdentity call, so a group with
        /// three members makes three lookups.
        /// </summary>
        public static List<PsGroups> GetMembersProject(TeamFoundationServer tfs, string project)
        {
            IGroupSecurityService gss = PsService.IGSS(tfs);
            List<PsGroups> lg = new List<PsGroups>();
            foreach (Identity group in gss.ListApplicationGroups(PsService.ICSS(tfs).GetProjectFromName(project).Uri))
            {
                List<PsMember> lm = new List<PsMember>();
                foreach (string sid in group.Members)
                {
                    Identity member = gss.ReadIdentity(SearchFactor.Sid, sid);
                    lm.Add(new PsMember() { DisplayName = member.DisplayName, AccountName = member.AccountName });
                }
                lg.Add(new PsGroups() { DisplayName = group.DisplayName, Members = lm });
            }
            return lg;
        }

        /// <summary>
        /// C# evaluates the arguments left to right, so an unknown group is reported before an
        /// unknown user is looked up.
        /// </summary>
        public static void AddUserToRole(string userName, string group, string project, TeamFoundationServer tfs, VersionControlServer vcs, IGroupSecurityService gss)
        {
            gss.AddMemberToApplicationGroup(GetGroup(group, project, tfs, gss).Sid, GetUser(userName, gss).Sid);
        }

        /// <summary>
        /// Resolves the group and the user exactly as AddUserToRole does, so the same
        /// ArgumentExceptions come back for unknown names.
        /// </summary>
        public static void RemoveUserToRole(string userName, string group, string project, TeamFoundationServer tfs, VersionControlServer vcs, IGroupSecurityService gss)
        {
            gss.RemoveMemberFromApplicationGroup(GetGroup(group, project, tfs, gss).Sid, GetUser(userName, gss).Sid);
        }

        /// <summary>Gets the latest version of the server path source into the local folder path.</summary>
        public static void GetLastVersion(string path, string source, TeamFoundationServer tfs)
        {
            // A fresh GUID as the name keeps each call from clashing with any workspace already on
            // the server.
            Workspace workspace = PsWorkSpace.CreateWorkspace(Guid.NewGuid().ToString(), PsService.VCS(tfs).AuthenticatedUser, source, path, tfs);
            try
            {
                workspace.Get();
            }
            finally
            {
                // The workspace is deleted even when Get throws; files copied before the failure
                // stay in the local folder.
                workspace.Delete();
            }
        }

        /// <summary>
        /// Looks the user up by account name; a null result becomes an ArgumentException naming the
        /// user, for example "Unknown user: zed".
        /// </summary>
        private static Identity GetUser(string userName, IGroupSecurityService gss)
        {
            Identity user = gss.ReadIdentity(SearchFactor.AccountName, userName);
            if (user == null)
                throw new ArgumentException("Unknown user: " + userName);
            return user;
        }

        /// <summary>
        /// Returns the first application group of the project whose display name matches while
        /// ignoring case, so "readers" finds "Readers"; when none matches, the exception names both
        /// the group and the project.
        /// </summary>
        private static Identity GetGroup(string group, string project, TeamFoundationServer tfs, IGroupSecurityService gss)
        {
            foreach (Identity g in gss.ListApplicationGroups(PsService.ICSS(tfs).GetProjectFromName(project).Uri))
                if (g.DisplayName.Equals(group, StringComparison.OrdinalIgnoreCase))
                    return g;
            throw new ArgumentException("Unknown group: " + group + " in " + project);
        }
    }
}
