/*
 * Creates, looks up and lists version control workspaces on a given Team Foundation server, each
 * call first obtaining its version control service through PsService.VCS. The creation overloads
 * funnel into one another: a single server/local path pair becomes a one-element mapping array,
 * the array overload creates the workspace and then applies the name and mappings with Update, and
 * the server call itself happens in the owner overload.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Provider;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace PowerShell.Host.PsTFS.CdmLet.PsObject
{
    public class PsWorkSpace
    {
        internal static Workspace CreateWorkspace(String Name, string Owner, string ServerPath, string LocalPath, TeamFoundationServer TFS)
        {
            WorkingFolder workingFolder = new WorkingFolder(ServerPath, LocalPath, WorkingFolderType.Map);
            WorkingFolder[] workingFolders = { workingFolder };
            return CreateWorkspace(Name, Owner, workingFolders, TFS);
        }

        internal static Workspace CreateWorkspace(String Name, string Owner, WorkingFolder[] workingFolders, TeamFoundationServer TFS)
        {
            Workspace workspace = CreateWorkspace(Name, Owner, TFS);
            workspace.Update(Name, null, workingFolders);
            return workspace;
        }

        internal static Workspace CreateWorkspace(string name, TeamFoundationServer TFS)
        {
            VersionControlServer VC = PsService.VCS(TFS);
            return CreateWorkspace(name, VC.AuthenticatedUser, TFS);
        }

        internal static Workspace CreateWorkspace(string name, string owner, TeamFoundationServer TFS)
        {
            VersionControlServer VC = PsService.VCS(TFS);
            // The workspace is created under a fresh GUID string; the array overload above is what
            // gives it the requested name through Update.
            return VC.CreateWorkspace(Guid.NewGuid().ToString(), owner);
        }

        internal static Workspace GetWorkspace(string Name, string Owner, TeamFoundationServer TFS)
        {
            VersionControlServer VC = PsService.VCS(TFS);
            return VC.GetWorkspace(Name, Owner);
        }

        internal static List<Workspace> GetAllWorkspace(TeamFoundationServer TFS)
        {
            List<Workspace> lWorkspace = new List<Workspace>();
            VersionControlServer VC = PsService.VCS(TFS);
            // Passes null for all three filters; the returned array is then copied element by
            // element into a new list.
            Workspace[] ws = VC.QueryWorkspaces(null, null, null);
            foreach (Workspace w in ws)
            {
                lWorkspace.Add(w);
            }

            return lWorkspace;
        }
    }
}
