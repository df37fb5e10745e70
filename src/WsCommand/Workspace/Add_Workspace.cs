/*
 * Implements an Add-Workspace cmdlet that creates a workspace on a Team Foundation server and
 * writes it to the pipeline. The server defaults to the one on the provider's current drive,
 * captured in the constructor, and can be replaced by the TFS parameter. ProcessRecord turns the
 * '|'-separated ServerPath and LocalPath values into working folder mappings and hands them to
 * PsWorkSpace. Any exception is reported as a non-terminating error and its stack trace logged,
 * and EndProcessing logs completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Provider;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.Client;
using PowerShell.Host.PsTFS.CdmLet.PsObject;



namespace PowerShell.Host.PsTFS.CdmLet
{
    [Cmdlet(VerbsCommon.Add, "Workspace")]
    public class Add_Workspace : Cmdlet
    {
        private TeamFoundationServer _tfs;
        private string _name;
        private string _owner;
        private string _serverPath;
        private string _localPath;

        [Parameter(Position = 0)]
        public TeamFoundationServer TFS
        {
            get { return _tfs; }
            set { _tfs = value; }
        }

        [Parameter(Position = 1)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [Parameter(Position = 2)]
        public string Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        [Parameter(Position = 3)]
        public string ServerPath
        {
            get { return _serverPath; }
            set { _serverPath = value; }
        }

        [Parameter(Position = 4)]
        public string LocalPath
        {
            get { return _localPath; }
            set { _localPath = value; }
        }
        
        /// <summary>
        /// Runs before PowerShell binds parameters, so a TFS argument supplied by the user replaces
        /// this drive-derived default.
        /// </summary>
        public Add_Workspace()
        {
            if (TFSProvider.s_TFSDriveInfo != null)
            {
                TFS = TFSProvider.s_TFSDriveInfo.TFS;
            }
        }

        protected override void ProcessRecord()
        {
            if (TFS == null) { WriteError(new ErrorRecord(new ArgumentException("No server TFS!!!"), "PsTFS", ErrorCategory.ObjectNotFound, TFS)); }

            try
            {
                // An unset ServerPath or LocalPath makes Split throw, which the catch below
                // reports.
                string[] ss = ServerPath.Split('|');
                string[] sl = LocalPath.Split('|');
                int intF = ss.Count();
                int intL = sl.Count();

                // Split always yields at least one element, so the deciding test is equal counts:
                // "$/A|$/B" with "C:\a|C:\b" gives two mappings paired by index, while "$/A|$/B"
                // with "C:\a" (2 versus 1) falls to the else branch and uses both strings whole.
                if (intF > 0 && intL > 0 && intF == intL)
                {
                    List<WorkingFolder> lwf = new List<WorkingFolder>();
                    for(int i=0; i < intF; i++)
                    {
                        WorkingFolder wf = new WorkingFolder(ss[i], sl[i]);
                        lwf.Add(wf);
                    }

                    this.WriteObject(PsWorkSpace.CreateWorkspace(Name, Owner, lwf.ToArray(), TFS));
                }
                else
                {
                    this.WriteObject(PsWorkSpace.CreateWorkspace(Name, Owner, ServerPath, LocalPath, TFS));
                }
            }
            catch (Exception ex)
            {
                ErrorRecord r = new ErrorRecord(ex, "<ID>", ErrorCategory.WriteError, null);
                WriteError(r);
                PsLog.AddLog(ex.StackTrace);
            }
        }


        protected override void EndProcessing()
        {
            PsLog.AddLog(null, "Add-Workspace is end");
            base.EndProcessing();
        }
    }
}
