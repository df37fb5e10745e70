/*
 * Extends a PowerShell drive description with a Team Foundation server connection and a project
 * name, both held as plain settable properties that stay null until assigned after construction.
 */
using System;
using System.Management.Automation;
using Microsoft.TeamFoundation.Client;

namespace PowerShell.Host.PsTFS.CdmLet
{
    public class TFSDriveInfo : PSDriveInfo
    {
        private TeamFoundationServer _tfs;
        public TeamFoundationServer TFS
        {
            get { return _tfs; }
            set { _tfs = value; }
        }

        private String _projectName;
        public String ProjectName
        {
            get { return _projectName; }
            set { _projectName = value; }
        }

        public TFSDriveInfo(PSDriveInfo driveInfo)
            : base(driveInfo)
        {

        }
    }
}
