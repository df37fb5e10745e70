/*
 * xUnit tests that drive the PsTFS module through an in-process PowerShell, typing commands much
 * as a user would. Each test gets its own instance: the constructor copies the sample store to a
 * fresh temp folder, points TFS_STORE at it, puts the stub devenv build first on PATH and imports
 * the built module, and Dispose removes the drive, closes the runspace and deletes the copy. Tests
 * call Run, which returns the script's output joined by commas and collects both kinds of
 * PowerShell errors in _errors. Assertions then compare that joined string or search _errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PsTFS.Tests
{
    /// <summary>Types the user's commands into an in-process PowerShell that has imported the built PsTFS.dll,
    /// against a temporary copy of the sample store (stubs/store).</summary>
    public class PsTFSTests : IDisposable
    {
        /// <summary>
        /// Used both as a drive root and as a Get-TFS argument; the tests expect it back unchanged
        /// as the server's Name.
        /// </summary>
        private const string Url = "http://localhost:8080/tfs";
        private const string Template = "MSF for Agile Software Development v5.0";
        /// <summary>
        /// Found once for the whole run by walking up from the test assembly's folder.
        /// </summary>
        private static readonly string Repo = FindRepo(AppContext.BaseDirectory);
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so every test instance gets a folder
        /// name of its own and starts from fresh sample data.
        /// </summary>
        private readonly string _store = Path.Combine(Path.GetTempPath(), "pstfs-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every Run call uses this one runspace, so variables and drives made by one call, such as
        /// a mounted tfs drive, are still there for the next.
        /// </summary>
        private readonly System.Management.Automation.PowerShell _ps = System.Management.Automation.PowerShell.Create();
        private readonly List<string> _errors = new List<string>();

        public PsTFSTests()
        {
            // The copy has to exist before TFS_STORE points at it, because the store reports an
            // unreachable server when the folder or its server.xml is missing.
            CopyFolder(Path.Combine(Repo, "stubs", "store"), _store);
            Environment.SetEnvironmentVariable("TFS_STORE", _store);
            // The Contains check stops PATH, which outlives each test instance, from gaining the
            // same folder once per test.
            string devenv = Path.Combine(Repo, "stubs", "devenv", "bin", "Debug", "net10.0");
            if (!Environment.GetEnvironmentVariable("PATH").Contains(devenv))
                Environment.SetEnvironmentVariable("PATH", devenv + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // Any error while importing the module fails the test here, before any test body runs.
            Run("Import-Module '" + Path.Combine(Repo, "src", "bin", "Debug", "net48", "PsTFS.dll") + "'");
            Assert.Empty(_errors);
        }

        public void Dispose()
        {
            // SilentlyContinue lets this pass when a test never mounted the drive or has already
            // removed it.
            Run("Remove-PSDrive tfs -ErrorAction SilentlyContinue");
            _ps.Dispose();
            // Deleting the copy also removes the files tests write into it, such as logs and
            // latest-* folders.
            Directory.Delete(_store, true);
        }

        private static string FindRepo(string folder)
        {
            // Walks up one folder at a time until a folder holding PsTFS.slnx is found. TrimEnd
            // matters because a base directory ends with a separator: "/r/tests/bin/Debug/"
            // becomes "/r/tests/bin/Debug", whose parent is "/r/tests/bin", whereas without the
            // trim GetDirectoryName would give back the same folder.
            return File.Exists(Path.Combine(folder, "PsTFS.slnx")) ? folder : FindRepo(Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar)));
        }

        private static void CopyFolder(string source, string target)
        {
            // File.Copy does not overwrite; the target is always a new GUID-named folder, so it
            // never meets an existing file.
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(source))
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
        }

        /// <summary>Runs a script as a user types it; its output, joined by commas. Errors go to _errors.</summary>
        private string Run(string script)
        {
            // Clearing the commands, the error stream and _errors first makes each Run report only
            // its own output and errors.
            _ps.Commands.Clear();
            _ps.Streams.Error.Clear();
            _errors.Clear();
            try
            {
                // Each output object is joined through its string form: outputs 1 and 2 give
                // "1,2", and no output gives "".
                return string.Join(",", _ps.AddScript(script).Invoke());
            }
            catch (RuntimeException ex)
            {
                _errors.Add(ex.Message);
                return string.Empty;
            }
            finally
            {
                // Runs after the catch as well, so non-terminating errors written by the script
                // join any terminating one in _errors.
                _errors.AddRange(_ps.Streams.Error.Select(e => e.ToString()));
            }
        }

        private void Mount(string root = Url)
        {
            // Out-Null keeps the drive object out of the output, so only errors decide whether
            // mounting worked.
            Run("New-PSDrive -Name tfs -PSProvider TFSProvider -Root '" + root + "' | Out-Null");
            Assert.Empty(_errors);
        }

        [Fact]
        public void GetTFS_WritesTheServerWithItsUser()
        {
            // Without credentials the server reports the current Windows user; with alice and her
            // password it reports alice.
            Assert.Equal(Url + "," + Environment.UserName, Run("$s = Get-TFS " + Url + "; $s.Name; $s.AuthenticatedUserName"));
            Assert.Equal("alice", Run("(Get-TFS " + Url + " alice secret).AuthenticatedUserName"));
        }

        [Fact]
        public void NewPSDrive_ListsTheValidPaths_AndRemovePSDriveDisposesTheServer()
        {
            // A bare server root offers WI, SC and TP, while a root naming a project after "|"
            // offers WI, SC, MP, DC and BL. Each pass removes the drive so the next one can mount
            // the name tfs again.
            foreach (string[] drive in new[] { new[] { Url, "WI,SC,TP" }, new[] { Url + "|Web", "WI,SC,MP,DC,BL" } })
            {
                Mount(drive[0]);
                Assert.Equal(drive[1], Run("(dir tfs:).Alias"));
                Assert.Equal("True,True,False", Run(@"Test-Path tfs:\WI; Test-Path tfs:\TP\Web; Test-Path tfs:\Foo"));
                // The server object is kept in $tfs before the drive goes; calling Authenticate on
                // it afterwards must fail with a "disposed" message, which shows that
                // Remove-PSDrive disposed the server.
                Run("$tfs = (Get-PSDrive tfs).TFS; Remove-PSDrive tfs; Get-PSDrive tfs -ErrorAction SilentlyContinue; $tfs.Authenticate()");
                Assert.Contains(_errors, e => e.Contains("disposed"));
            }
        }

        [Fact]
        public void NewPSDrive_OnAServerThatCannotBeReached_MountsNothing()
        {
            // An empty store folder has no server.xml, so connecting fails with a message that
            // contains the URL, and no drive is left mounted.
            Directory.Delete(_store, true);
            Directory.CreateDirectory(_store);
            Assert.Equal(string.Empty, Run("New-PSDrive -Name tfs -PSProvider TFSProvider -Root " + Url + "; Get-PSDrive tfs -ErrorAction SilentlyContinue"));
            Assert.Contains(_errors, e => e.Contains(Url));
        }

        [Fact]
        public void GetLogTFS_KeepsTheMessagesOnlyWhileOn()
        {
            // The first Get-LogTFS -OnLog call turns logging on and the last one returns the kept
            // messages, which must include the end of Get-TFS.
            Assert.Contains("Get-TFS is end", Run("Get-LogTFS -OnLog $true | Out-Null; Get-TFS " + Url + " | Out-Null; Get-LogTFS -OnLog $true"));
            // A count taken by a call without -OnLog must stay the same across another Get-TFS, so
            // nothing is kept in that state.
            Assert.Equal("True", Run("$before = (Get-LogTFS).Count; Get-TFS " + Url + " | Out-Null; (Get-LogTFS).Count -eq $before"));
        }

        [Fact]
        public void Dir_ListsWorkItems_ByIdTypeAndState()
        {
            Mount();
            // The first two entries of the WI listing are its TYPE and STATE folders, so work
            // items 1 to 5 sit at indexes 2 to 6.
            Assert.Equal("Type,State,1,2,3,4,5", Run(@"$w = dir tfs:\WI; $w.Title[0..1]; $w.Id[2..6]"));
            Assert.Equal("Add a search box", Run(@"(dir tfs:\WI\2).Title"));
            Assert.Equal("Bug,Task", Run(@"(dir tfs:\WI\TYPE).Name"));
            Assert.Equal("1,3,4", Run(@"(dir tfs:\WI\TYPE\Bug).Id"));
            Assert.Equal("Active,Resolved,Closed,New", Run(@"dir tfs:\WI\STATE | % { $_ }"));
            Assert.Equal("1,2,4", Run(@"(dir tfs:\WI\STATE\Active).Id"));
        }

        [Fact]
        public void Dir_ScopedToAProject_ListsOnlyItsWorkItems()
        {
            Mount();
            // The same answer must come from the project path on a server drive and from a drive
            // scoped to Web; bug 4, listed in the server-wide Bug folder, is not Web's.
            Assert.Equal("1,3", Run(@"(dir tfs:\TP\Web\WI\TYPE\Bug).Id"));
            Run("Remove-PSDrive tfs");
            Mount(Url + "|Web");
            Assert.Equal("1,3", Run(@"(dir tfs:\WI\TYPE\Bug).Id"));
        }

        [Fact]
        public void Dir_ListsSourceControlFolders()
        {
            Mount();
            Assert.Equal("..,Intranet,Web", Run(@"(dir tfs:\SC).Name.Trim()"));
            Assert.Equal("..:Folder,app:Folder,default.aspx:File", Run(@"dir tfs:\TP\Web\SC\src | % { $_ } | % { $_.Name.Trim() + ':' + $_.ItemType }"));
            // The file is written straight into the store copy while the drive is mounted, and the
            // next listing must already show it.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(_store, "tree", "Web", "scripts")).FullName, "build.ps1"), "");
            Assert.Equal("..,build.ps1", Run(@"(dir tfs:\TP\Web\SC\scripts).Name.Trim()"));
            Run(@"Remove-Item tfs:\TP\Web\SC\src");
            Assert.Contains(_errors, e => e.Contains("prompts the user"));  // src has children: Remove-Item asks first
        }

        [Fact]
        public void Dir_ListsTeamProjects()
        {
            Mount();
            Assert.Equal("Web,Intranet", Run(@"(dir tfs:\TP).Name"));
        }

        [Fact]
        public void Dir_ListsAProjectsBuilds()
        {
            Mount();
            // Builds come back in the store's order with their number strings as stored.
            Assert.Equal("Web CI_20261201.1,Web CI_20261202.1,Web Nightly_20261202.1,Web CI_20261203.1", Run(@"(dir tfs:\TP\Web\BL).Number"));
        }

        [Fact]
        public void Dir_FiltersBuildsByStatus()
        {
            Mount();
            // The STATUS folder lists every BuildStatus name, and the Failed folder holds only the
            // one failed build.
            Assert.Equal("Failed,InProgress,NotStarted,PartiallySucceeded,Stopped,Succeeded", Run(@"dir tfs:\TP\Web\BL\STATUS | % { $_ }"));
            Assert.Equal("Web CI_20261202.1", Run(@"(dir tfs:\TP\Web\BL\STATUS\Failed).Number"));
        }

        [Fact]
        public void Dir_ListsAProjectsGroupsAndMembers()
        {
            Mount();
            // Members.AccountName enumerates the members, and PowerShell joins the resulting array
            // with spaces when it is added to a string, so Contributors gives "alice bob".
            Assert.Equal("Contributors:alice bob,Readers:dave", Run(@"dir tfs:\TP\Web\MP | % { $_ } | % { $_.DisplayName + ':' + $_.Members.AccountName }"));
            Assert.Equal("Alice Martin,Bob Durand", Run(@"(dir tfs:\TP\Web\MP\Contributors).DisplayName"));
        }
        [Fact]
        public void AddProject_CreatesANewOrBranchedProject()
        {
            Mount();
            string logs = Path.Combine(_store, "logs");
            // Creates Mobile from scratch, then checks that it shows up as a project with work
            // item types, groups, a source control folder and the log file devenv wrote.
            Run("Add-Project -ProjectName Mobile -LogFolder '" + logs + "' -ProjectSiteTitle Mobile -ProjectSiteDescription 'Mobile apps' -SccCreateType New -ProcessTemplateName '" + Template + "'");
            Assert.Empty(_errors);
            Assert.Equal("Web,Intranet,Mobile", Run(@"(dir tfs:\TP).Name"));
            Assert.Equal("Bug,Task", Run(@"(dir tfs:\TP\Mobile\WI\TYPE).Name"));
            Assert.Equal("Contributors,Readers", Run(@"(dir tfs:\TP\Mobile\MP).DisplayName"));
            Assert.Equal("..,Intranet,Mobile,Web", Run(@"(dir tfs:\SC).Name.Trim()"));
            Assert.True(File.Exists(Path.Combine(logs, "Mobile.log")));

            // Branching from $/Web/src must give Tablet's source control root the children of src,
            // app and default.aspx.
            Run("Add-Project -ProjectName Tablet -LogFolder '" + logs + "' -ProjectSiteTitle Tablet -ProjectSiteDescription 'Tablet apps' -SccCreateType Branch -SccBranchFromPath '$/Web/src' -ProcessTemplateName '" + Template + "'");
            Assert.Empty(_errors);
            Assert.Equal("app,default.aspx", Run(@"(dir tfs:\TP\Tablet\SC).Name.Trim()"));
        }

        [Fact]
        public void AddProject_WithAnUnknownTemplate_ReportsTheLogAndCreatesNothing()
        {
            Mount();
            Run("Add-Project -ProjectName Mobile -LogFolder '" + Path.Combine(_store, "logs") + "' -ProjectSiteTitle Mobile -ProjectSiteDescription 'Mobile apps' -SccCreateType New -ProcessTemplateName Scrum");
            // The failed creation surfaces the log text as an error, and the project list stays as
            // it was.
            Assert.Contains(_errors, e => e.Contains("The process template Scrum does not exist"));
            Assert.Equal("Web,Intranet", Run(@"(dir tfs:\TP).Name"));
        }

        [Fact]
        public void AddMemberProject_AddsAKnownUserToAKnownGroup()
        {
            Mount();
            // Add-MemberProject names no project here; it runs after a listing of Web's MP folder
            // and a provider-qualified Test-Path in the same script, and the change lands in Web's
            // Readers group.
            Run(@"dir tfs:\TP\Web\MP | Out-Null; Test-Path 'TFSProvider::' | Out-Null; Add-MemberProject -UserName carol -Roles Readers");
            Assert.Empty(_errors);
            // The new member is listed after the existing one.
            Assert.Equal("dave,carol", Run(@"(dir tfs:\TP\Web\MP\Readers).AccountName"));
            // An unknown user, and then an unknown group, must each produce an error that names
            // the unknown value.
            Run("Add-MemberProject -UserName zed -Roles Readers");
            Assert.Contains(_errors, e => e.Contains("zed"));
            Run("Add-MemberProject -UserName bob -Roles Nobody");
            Assert.Contains(_errors, e => e.Contains("Nobody"));
            // Neither failed attempt changed any group.
            Assert.Equal("Contributors:alice bob,Readers:dave carol", Run(@"dir tfs:\TP\Web\MP | % { $_ } | % { $_.DisplayName + ':' + $_.Members.AccountName }"));
        }

        [Fact]
        public void RemoveProjectMember_RemovesTheUserFromTheGroup()
        {
            Mount();
            Run(@"dir tfs:\TP\Web\MP | Out-Null; Remove-ProjectMember -UserName alice -Roles Contributors");
            Assert.Empty(_errors);
            Assert.Equal("bob", Run(@"(dir tfs:\TP\Web\MP\Contributors).AccountName"));
        }

        [Fact]
        public void AddWorkspace_MapsEachServerPathToItsLocalPath()
        {
            string folders = "$w.Name; $w.OwnerName; $w.Folders | % { $_.ServerItem + '>' + $_.LocalItem }";
            // Server and local paths are split on "|" and paired in order. When there is only one
            // local path, the whole server string stays a single mapping, as for ws2; with no
            // server path, as for ws3, the command reports an error.
            Assert.Equal("ws1,alice,$/Web/src>/l/src,$/Web/docs>/l/docs", Run("$w = Add-Workspace (Get-TFS " + Url + ") ws1 alice '$/Web/src|$/Web/docs' '/l/src|/l/docs'; " + folders));
            Assert.Equal("ws2,bob,$/Web/src|$/Web/docs>/l/src", Run("$w = Add-Workspace (Get-TFS " + Url + ") ws2 bob '$/Web/src|$/Web/docs' '/l/src'; " + folders));
            Run("Add-Workspace (Get-TFS " + Url + ") ws3 bob -LocalPath /l/src");
            Assert.NotEmpty(_errors);
        }

        [Fact]
        public void GetLastVersion_GetsTheFilesOfTheServerPath()
        {
            foreach (string source in new[] { "$/Web/src", "Web/src" })
            {
                // Naming the folder after the source length gives "latest-9" for "$/Web/src" and
                // "latest-7" for "Web/src", so the two passes never share a target.
                string target = Path.Combine(_store, "latest-" + source.Length);
                string log = Run("Get-LogTFS -OnLog $true | Out-Null; Get-LastVersion (Get-TFS " + Url + ") '" + source + "' '" + target + "'; Get-LogTFS -OnLog $true");
                // Ordinal order puts "Login.cs" before "default.aspx" because 'L' (76) comes
                // before 'd' (100).
                Assert.Equal(new[] { "Login.cs", "default.aspx" }, Directory.GetFiles(target, "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
                // Each copied file is logged as "Getting: " followed by its full local path.
                Assert.Contains("Getting: " + Path.Combine(target, "app", "Login.cs"), log);
            }
        }

        [Fact]
        public void GetLastVersion_OfAServerPathThatDoesNotExist_GetsNothingAndLogsIt()
        {
            string target = Path.Combine(_store, "latest");
            string log = Run("Get-LogTFS -OnLog $true | Out-Null; Get-LastVersion (Get-TFS " + Url + ") '$/Nowhere' '" + target + "'; Get-LogTFS -OnLog $true");
            // A missing server path copies nothing, so the target folder is never created, and the
            // log records a non-fatal failure for that path.
            Assert.False(Directory.Exists(target));
            Assert.Contains("Non-fatal failure: $/Nowhere", log);
        }
    }
}
