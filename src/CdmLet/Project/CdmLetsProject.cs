/*
 * Provides PowerShell cmdlets that add a user to a team project role or remove one from it, fetch
 * the latest version of a server path, and toggle and read the PsLog log. The membership and
 * latest-version cmdlets take their server, and a project name or path, from the provider's
 * current drive (TFSProvider.s_TFSDriveInfo) in their constructors, so values bound from the
 * command line override those defaults. The membership cmdlets check that the server and project
 * are set, get services through PsService, and hand the work to PsMethode. Each of these three
 * cmdlets ends by writing a completion entry to PsLog.
 */
using System;
using System.Linq;
using System.Management.Automation;
using PowerShell.Host.PsTFS.CdmLet.PsObject;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Client;
using System.Collections.Generic;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.VersionControl.Common;
namespace PowerShell.Host.PsTFS.CdmLet
{
    /// <summary>
    /// Removes UserName from the role named by Roles in ProjectName; the change itself is made by
    /// PsMethode.RemoveUserToRole.
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "ProjectMember")]
    public class Remove_ProjectMember : Cmdlet
    {
        private TeamFoundationServer tfsCollectionValue;
        [Parameter(Position = 0)]
        public TeamFoundationServer TFS
        {
            get { return tfsCollectionValue; }
            set { tfsCollectionValue = value; }
        }


        private string m_Project;
        [Parameter(Position = 1)]
        public string ProjectName
        {
            get { return m_Project; }
            set { m_Project = value; }
        }


        private string m_UserName;
        [Parameter(Position = 2, Mandatory = true)]
        [ValidateNotNullOrEmpty()]
        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        private string m_Group;
        [Parameter(Position = 3, Mandatory = true)]
        [ValidateNotNullOrEmpty()]
        public string Roles
        {
            get { return m_Group; }
            set { m_Group = value; }
        }



        /// <summary>
        /// PowerShell creates the cmdlet before it binds parameters, so these drive values are only
        /// defaults that -TFS and -ProjectName replace. With no drive mounted both stay null, and
        /// ProcessRecord reports an error.
        /// </summary>
        public Remove_ProjectMember()
        {
            if (TFSProvider.s_TFSDriveInfo != null)
            {
                this.TFS = TFSProvider.s_TFSDriveInfo.TFS;
                this.ProjectName = TFSProvider.s_TFSDriveInfo.ProjectName;
            }
        }

        protected override void ProcessRecord()
        {

            // WriteError is non-terminating, so the cmdlet returns for this record and the
            // pipeline goes on to the next one.
            if (TFS == null)
            {
                WriteError(new ErrorRecord(new ArgumentException("No server TFS!!!"), "PsTFS", ErrorCategory.ObjectNotFound, TFS));
                return;
            }

            // Only null is rejected here; an empty project name is passed on to PsMethode
            // unchanged.
            if (ProjectName == null)
            {
                WriteError(new ErrorRecord(new ArgumentException("No server ProjectName!!!"), "PsTFS", ErrorCategory.ObjectNotFound, TFS));
                return;
            }

            // VCS reuses PsService's cached instance unless the server name differs, while IGSS
            // asks the server for the group security service on every call.
            VersionControlServer vcs = PsService.VCS(TFS);
            IGroupSecurityService gss = PsService.IGSS(TFS);

            PsMethode.RemoveUserToRole(UserName, Roles, ProjectName, TFS, vcs, gss);
        }
        protected override void EndProcessing()
        {
            // The null first argument is the event-args slot that PsService's handlers fill;
            // completion entries carry only a message.
            PsLog.AddLog(null, "Remove-ProjectMember is end");
            base.EndProcessing();
        }

    }
    /// <summary>
    /// Sets PsLog.bLog and writes whatever PsLog.GetLog returns as a single pipeline object.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "LogTFS")]
    public class Get_LogTFS : Cmdlet
    {
        private Boolean m_Log;
        /// <summary>
        /// A Boolean parameter that is not passed keeps the value false, so a plain Get-LogTFS call
        /// also sets PsLog.bLog to false.
        /// </summary>
        [Parameter(Position = 0)]
        [ValidateNotNullOrEmpty()]
        public Boolean OnLog
        {
            get { return m_Log; }
            set { m_Log = value; }
        }

        protected override void ProcessRecord()
        {
            // The flag is assigned before the log is read, and it stays in PsLog for every later
            // cmdlet in the session.
            PsLog.bLog = OnLog;
            WriteObject(PsLog.GetLog());
        }

    }
    [Cmdlet(VerbsCommon.Get, "LastVersion")]
    public class Get_LastVersion : Cmdlet
    {

        private TeamFoundationServer tfsCollectionValue;
        [Parameter(Position = 0)]
        public TeamFoundationServer TFS
        {
            get { return tfsCollectionValue; }
            set { tfsCollectionValue = value; }
        }

        private string m_Source;
        [Parameter(Position = 1)]
        public string Source
        {
            get { return m_Source; }
            set { m_Source = value; }
        }

        private string m_Path;
        [Parameter(Position = 2)]
        public string Path
        {
            get { return m_Path; }
            set { m_Path = value; }
        }

        /// <summary>
        /// Unlike the membership cmdlets, this one puts the drive's project name into Path rather
        /// than into a project parameter.
        /// </summary>
        public Get_LastVersion()
        {
            if (TFSProvider.s_TFSDriveInfo != null)
            {
                this.TFS = TFSProvider.s_TFSDriveInfo.TFS;
                Path = TFSProvider.s_TFSDriveInfo.ProjectName;
            }
        }

        protected override void ProcessRecord()
        {
            try
            {
                // Getting the service registers PsService's logging handlers on it when this
                // server is not cached yet; only TFS is passed on below.
                VersionControlServer vcs = PsService.VCS(TFS);
                if (Source == null)
                    Source = string.Empty;

                // Turns a relative name into a server path, for example "Main/src" becomes
                // "$/Main/src" and an omitted Source becomes "$/". A '$' anywhere in the string
                // leaves it unchanged, so "$/Proj" is kept as it is.
                if (!Source.Contains('$'))
                    Source = "$/" + Source;

                PsMethode.GetLastVersion(Path, Source, TFS);
            }
            catch (Exception ex)
            {
                // Any exception from the service lookup or the get becomes a non-terminating
                // error, and its stack trace is also written to PsLog.
                ErrorRecord errorRecord =
                    new ErrorRecord(ex, "<ID>", ErrorCategory.WriteError, null);
                WriteError(errorRecord);
                PsLog.AddLog(ex.StackTrace);
            }
        }
        protected override void EndProcessing()
        {
            PsLog.AddLog(null, "Get-Changeset is end");
            base.EndProcessing();
        }
    }

    /// <summary>
    /// Adds UserName to the role named by Roles in ProjectName through PsMethode.AddUserToRole,
    /// with the same server and project checks as Remove_ProjectMember.
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "MemberProject")]
    public class Add_MemberProject : Cmdlet
    {
        private TeamFoundationServer tfsCollectionValue;
        [Parameter(Position = 0)]
        public TeamFoundationServer TFS
        {
            get { return tfsCollectionValue; }
            set { tfsCollectionValue = value; }
        }

        private string m_Project;
        [Parameter(Position = 1)]
        public string ProjectName
        {
            get { return m_Project; }
            set { m_Project = value; }
        }

        private string m_UserName;
        [Parameter(Position = 2, Mandatory = true)]
        [ValidateNotNullOrEmpty()]
        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        private string m_Group;
        [Parameter(Position = 3, Mandatory = true)]
        [ValidateNotNullOrEmpty()]
        public string Roles
        {
            get { return m_Group; }
            set { m_Group = value; }
        }

        public Add_MemberProject()
        {
            if (TFSProvider.s_TFSDriveInfo != null)
            {
                this.TFS = TFSProvider.s_TFSDriveInfo.TFS;
                this.ProjectName = TFSProvider.s_TFSDriveInfo.ProjectName;
                
            }
            // Both parameters are mandatory and ValidateNotNullOrEmpty rejects empty input, so
            // these empty defaults are always replaced by bound values before ProcessRecord runs.
            UserName = string.Empty;
            Roles = string.Empty;
        }


        protected override void ProcessRecord()
        {

            if (TFS == null)
            {
                WriteError(new ErrorRecord(new ArgumentException("No server TFS!!!"), "PsTFS", ErrorCategory.ObjectNotFound, TFS));
                return;
            }

            if (ProjectName == null)
            {
                WriteError(new ErrorRecord(new ArgumentException("No server ProjectName!!!"), "PsTFS", ErrorCategory.ObjectNotFound, TFS));
                return;
            }

            VersionControlServer vcs = PsService.VCS(TFS);
            IGroupSecurityService gss = PsService.IGSS(TFS);

            PsMethode.AddUserToRole(UserName, Roles, ProjectName, TFS, vcs, gss);
        }
        protected override void EndProcessing()
        {
            PsLog.AddLog(null, "Add-MemberProject is end");
            base.EndProcessing();
        }
    }
}
