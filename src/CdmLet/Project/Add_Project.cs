/*
 * Defines the Add-Project cmdlet, which creates a team project on a Team Foundation Server from
 * bound parameters. The server comes from the -TFS parameter or, if that is omitted, from the
 * current TFS provider drive read in the constructor. ProcessRecord passes the server to
 * PsService.ICSS, then hands the server name and the other parameters to PsMethode.CreateProject.
 * Any exception is written as a non-terminating error and its stack trace is logged. EndProcessing
 * then logs the end of the run.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Provider;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.Client;
using PowerShell.Host.PsTFS.CdmLet.PsObject;



namespace PowerShell.Host.PsTFS.CdmLet
{
    [Cmdlet(VerbsCommon.Add, "Project")]
    public class Add_Project : Cmdlet
    {
        private TeamFoundationServer _tfs;

        /// <summary>
        /// Optional. When it is omitted, it keeps the value the constructor took from the provider
        /// drive.
        /// </summary>
        [Parameter( Position = 0)]
        public TeamFoundationServer TFS
        {
            get { return _tfs; }
            set { _tfs = value; }
        }

        private string _projectName;
        [Parameter( Position = 1, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string ProjectName
        {
            get { return _projectName; }
            set { _projectName = value; }
        }

        private string _logFolder;
        [Parameter(Position = 2, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string LogFolder
        {
            get { return _logFolder; }
            set { _logFolder = value; }
        }

        private string _projectSiteTitle;
        [ValidateNotNullOrEmpty]
        [Parameter(Position = 3, Mandatory = true)]
        public string ProjectSiteTitle
        {
            get { return _projectSiteTitle; }
            set { _projectSiteTitle = value; }
        }


        private string _projectSiteDescription;

        [Parameter(Position = 4, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string ProjectSiteDescription
        {
            get { return _projectSiteDescription; }
            set { _projectSiteDescription = value; }
        }

        private string _sccCreateType;

        [Parameter(Position = 5, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string SccCreateType
        {
            get { return _sccCreateType; }
            set { _sccCreateType = value; }
        }        

        private string _sccBranchFromPath;

        /// <summary>
        /// The only optional string parameter. The not-empty check applies only when a value is
        /// supplied, so omitting it passes null to CreateProject.
        /// </summary>
        [Parameter(Position = 6)]
        [ValidateNotNullOrEmpty]
        public string SccBranchFromPath
        {
            get { return _sccBranchFromPath; }
            set { _sccBranchFromPath = value; }
        }

        private string _processTemplateName;
        [Parameter(Position = 7, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string ProcessTemplateName
        {
            get { return _processTemplateName; }
            set { _processTemplateName = value; }
        }    

        
        /// <summary>
        /// PowerShell constructs the cmdlet before binding parameters, so an explicit -TFS
        /// overwrites this drive default.
        /// </summary>
        public Add_Project()
        {
            if (TFSProvider.s_TFSDriveInfo != null)
            {
                TFS = TFSProvider.s_TFSDriveInfo.TFS;
            }
        }

        protected override void ProcessRecord()
        {
            try
            {

                if (TFS == null) { WriteError(new ErrorRecord(new ArgumentException("No server TFS!!!"), "PsTFS", ErrorCategory.ObjectNotFound, TFS)); }
                PsService.ICSS(TFS);
                PsMethode.CreateProject(TFS.Name, LogFolder, ProjectName, ProjectSiteTitle, ProjectSiteDescription, SccCreateType, SccBranchFromPath, ProcessTemplateName);
            }
            catch (Exception ex)
            {
                // Every failure, including one raised inside CreateProject, is reported with
                // ErrorCategory.WriteError whatever its cause. The error is non-terminating, so
                // later pipeline records are still processed.
                ErrorRecord r = new ErrorRecord(ex, "<ID>", ErrorCategory.WriteError, null);
                WriteError(r);
                PsLog.AddLog(ex.StackTrace);
            }
        }

        protected override void EndProcessing()
        {
            // Runs once after all records, whether or not project creation succeeded.
            PsLog.AddLog(null, "Add-Project is end");
            base.EndProcessing();
        }


    }
}
