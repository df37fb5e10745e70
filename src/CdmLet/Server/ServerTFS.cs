/*
 * Get-TFS cmdlet that connects to a Team Foundation Server at the given URL and writes the server
 * object to the pipeline. It uses explicit network credentials only when both Login and Password
 * are given, and otherwise uses the factory lookup. Failures become PowerShell errors, and their
 * stack traces go to PsLog.
 */
using System;
using PowerShell.Host.PsTFS.CdmLet.PsObject;
using System.Management.Automation;
using Microsoft.TeamFoundation.Client;
using System.Net;

namespace PowerShell.Host.PsTFS.CdmLet
{
    [Cmdlet(VerbsCommon.Get, "TFS")]
    public class ServerTFS : Cmdlet
    {
        [Parameter(Position = 0, Mandatory = true), ValidateNotNullOrEmpty()]
        public string url { get; set; }
        [Parameter(Position = 1), ValidateNotNullOrEmpty()]
        public string Login { get; set; }
        [Parameter(Position = 2), ValidateNotNullOrEmpty()]
        public string Password { get; set; }
        protected override void ProcessRecord()
        {
            try
            {
                TeamFoundationServer tfs = null;
                // Both values must be non-null, so supplying only one of them falls back to the
                // factory path and ignores the other.
                if (this.Login != null && this.Password != null)
                {
                    NetworkCredential cred = new NetworkCredential(this.Login, this.Password);
                    tfs = new TeamFoundationServer(this.url, cred);
                }
                else
                {
                    tfs = TeamFoundationServerFactory.GetServer(this.url);
                }
                WriteObject(tfs);
            }
            catch (Exception ex)
            {
                // WriteError reports a non-terminating error, so the cmdlet keeps running and
                // EndProcessing still writes its log entry.
                ErrorRecord error = new ErrorRecord(ex, "<ID>", ErrorCategory.WriteError, null);
                WriteError(error);
                PsLog.AddLog(null, ex.StackTrace);
            }
        }

        protected override void EndProcessing()
        {
            PsLog.AddLog(null, "Get-TFS is end");
            base.EndProcessing();
        }
    }
}
