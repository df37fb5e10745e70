/*
 * Gives the cmdlets access to server services and keeps one version control server and one work
 * item store in static fields shared by the whole process. VCS(Tfs) and WIS(Tfs) keep their cached
 * instance while the server name matches and fetch a new one when it differs. They attach the
 * logging handlers only to a newly fetched instance, and each handler writes a line to PsLog. The
 * parameterless overloads build a missing cache from the server of the other cache. Group
 * security, common structure and build services are requested again on every call.
 */
using System;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.VersionControl.Common;

using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.Build.Client;


namespace PowerShell.Host.PsTFS.CdmLet.PsObject
{
    public class PsService
    {
        /// <summary>
        /// Holds the authenticated user name whenever VCS(Tfs) fetches a new VersionControlServer;
        /// until then it is empty.
        /// </summary>
        public static string User = string.Empty;

        static VersionControlServer vcs = null;
        static WorkItemStore wis = null;
        static IGroupSecurityService gss = null;
        static ICommonStructureService css = null;

        #region VCS member

        public static IGroupSecurityService IGSS(TeamFoundationServer Tfs)
        {
            // The field is overwritten on each call and is not consulted, so every call goes to
            // the server again.
            gss = (IGroupSecurityService)Tfs.GetService(typeof(IGroupSecurityService));
            return gss;
        }

        public static ICommonStructureService ICSS(TeamFoundationServer Tfs)
        {
            css = (ICommonStructureService)Tfs.GetService(typeof(ICommonStructureService));
            return css;
        }

        /// <summary>
        /// If no version control server is cached but a work item store is, builds one from that
        /// store's server; if neither is cached, it returns null.
        /// </summary>
        public static VersionControlServer VCS()
        {
            if (vcs == null)
            {
                if (wis != null)
                {
                    // The return value is discarded, because the call's effect is to fill the vcs
                    // field that is returned below.
                    VCS(wis.TeamFoundationServer);
                }
            }
            return vcs;
        }

        public static VersionControlServer VCS(TeamFoundationServer Tfs)
        {
            if (vcs != null)
            {
                // The cache is matched by server name only: cached for "A" and called with "B",
                // the instance is dropped and fetched again; called with "A" again, it is reused
                // even if a different TeamFoundationServer object is passed.
                if (vcs.TeamFoundationServer.Name != Tfs.Name)
                    vcs = null;
            }
            if (vcs == null)
            {
                vcs = (VersionControlServer)Tfs.GetService(typeof(VersionControlServer));
                // Subscribing only inside this branch keeps a cached instance from getting
                // duplicate handlers and log lines on repeated calls.
                vcs.AfterWorkItemsUpdated += new AfterWorkItemsUpdatedEventHandler(vcs_AfterWorkItemsUpdated);
                vcs.BeforeCheckinPendingChange += new ProcessingChangeEventHandler(vcs_BeforeCheckinPendingChange);
                vcs.BeforeWorkItemsUpdate += new BeforeWorkItemsUpdateEventHandler(vcs_BeforeWorkItemsUpdate);
                vcs.Conflict += new ConflictEventHandler(vcs_Conflict);
                vcs.NonFatalError += new ExceptionEventHandler(vcs_NonFatalError);
                vcs.NewPendingChange += new PendingChangeEventHandler(vcs_NewPendingChange);
                vcs.Getting += new GettingEventHandler(vcs_Getting);
                User = vcs.TeamFoundationServer.AuthenticatedUserName;
            }
            return vcs;
        }
        static void vcs_Getting(object sender, GettingEventArgs e)
        {
            PsLog.AddLog(e, "Getting: " + e.TargetLocalItem + ", status: " + e.Status);
        }

        static void vcs_NewPendingChange(object sender, PendingChangeEventArgs e)
        {
            PsLog.AddLog(e, "Pending " + PendingChange.GetLocalizedStringForChangeType(e.PendingChange.ChangeType) + " on " + e.PendingChange.LocalItem);
        }

        static void vcs_NonFatalError(object sender, ExceptionEventArgs e)
        {
            // Warnings (e.g. get of a deleted file) go here
            if (e.Exception != null)
            {
                PsLog.AddLog(e, "Non-fatal exception: " + e.Exception.Message);
            }
            else
            {
                // When no exception is attached, the message comes from e.Failure instead.
                PsLog.AddLog(e, "Non-fatal failure: " + e.Failure.Message);
            }
        }

        static void vcs_Conflict(object sender, ConflictEventArgs e)
        {
            PsLog.AddLog(e, "Conflict : " + e.Message);
        }

        /// <summary>
        /// Writes one log line for each work item in the update, with its title and its check-in
        /// action.
        /// </summary>
        static void vcs_BeforeWorkItemsUpdate(object sender, WorkItemsUpdateEventArgs e)
        {
            foreach (WorkItemCheckinInfo w in e.WorkItemInfo)
            {
                //Events are check-in, resolve, push, etc.
                PsLog.AddLog(e, "AfterWorkItemsUpdated : " + w.WorkItem.Title + "| CheckinAction : " + w.CheckinAction.ToString());

            }
        }

        static void vcs_BeforeCheckinPendingChange(object sender, ProcessingChangeEventArgs e)
        {
            PsLog.AddLog(e, "BeforeCheckinPendingChange : " + e.PendingChange.LocalItem);
        }

        static void vcs_AfterWorkItemsUpdated(object sender, WorkItemsUpdateEventArgs e)
        {
            foreach (WorkItemCheckinInfo w in e.WorkItemInfo)
            {
                PsLog.AddLog(e, "AfterWorkItemsUpdated : " + w.WorkItem.Title + "| CheckinAction : " + w.CheckinAction.ToString());
            }
        }
        #endregion

        #region WIT member
        /// <summary>
        /// Mirrors VCS(): builds the work item store from the cached version control server's
        /// server, or returns null when neither cache is set.
        /// </summary>
        public static WorkItemStore WIS()
        {
            if (wis == null)
            {
                if (vcs != null)
                {
                    WIS(vcs.TeamFoundationServer);
                }
            }
            return wis;
        }
        public static WorkItemStore WIS(TeamFoundationServer Tfs)
        {
            if (wis != null)
            {
                // Uses the same server-name match as VCS(Tfs); on a mismatch the store and its
                // handler registration are replaced.
                if (wis.TeamFoundationServer.Name != Tfs.Name)
                    wis = null;
            }
            if (wis == null)
            {
                wis = (WorkItemStore)Tfs.GetService(typeof(WorkItemStore));
                wis.MetadataChanged += new MetadataChangeEventHandler(wis_MetadataChanged);
                wis.ImportEventHandler += new ImportEventHandler(wis_ImportEventHandler);
            }
            return wis;
        }

        internal static void wis_ImportEventHandler(object sender, ImportEventArgs e)
        {
            // The message is prefixed with sender.ToString().
            PsLog.AddLog(e, sender.ToString() + " : " + e.Message);
        }

        static void wis_MetadataChanging(object sender, MetadataEventArgs e)
        {
            PsLog.AddLog(e, e.MetadataChangeFlags.ToString());
        }

        static void wis_MetadataChanged(object sender, MetadataEventArgs e)
        {
            PsLog.AddLog(e, e.MetadataChangeFlags.ToString());
        }

        #endregion


        #region IBS member
        /// <summary>
        /// The build service is not cached, so each call requests it from the given server.
        /// </summary>
        public static IBuildServer IBS(TeamFoundationServer Tfs)
        {
            return (IBuildServer)Tfs.GetService(typeof(IBuildServer));
        }
        #endregion
    }
}
