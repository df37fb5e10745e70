/*
 * Compares two version-control trees, each at a chosen version, file by file, and returns one
 * Ps2FilesDiff per file found. Every Diff overload ends in the VersionSpec overload, which creates
 * a temporary workspace, runs DisplayVersionDiff and then deletes the workspace.
 * DisplayVersionDiff pairs files by name and folder, downloads each matched pair and passes it to
 * Compare, and records unmatched files as left-only or right-only. The result list and the
 * workspace are static fields shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PowerShell.Host.PsTFS.CdmLet.PsObject;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Common;
using System.IO;
using System.Xml.Serialization;

namespace PowerShell.Host.PsTFS.CdmLet.PsObject
{
    public class PsDiff
    {
        /// <summary>
        /// Filled by DisplayVersionDiff and returned by Diff. The caller receives this list object
        /// itself, and the next comparison assigns a fresh list instead of clearing it.
        /// </summary>
        private static List<Ps2FilesDiff> retour = new List<Ps2FilesDiff>();
        /// <summary>
        /// Created on first use under a GUID name for the authenticated user, so version specs can
        /// be resolved. It is deleted and reset to null after a successful comparison.
        /// </summary>
        private static Workspace workspace;

        public static List<Ps2FilesDiff> Diff(string source, string target, TeamFoundationServer tfs, VersionControlServer vcs, bool Information)
        {
            return Diff(source, target, tfs, VersionSpec.Latest, VersionSpec.Latest, vcs, Information);     
        }
        public static List<Ps2FilesDiff> Diff(string source, string target, TeamFoundationServer tfs, int ChangesetL,int ChangesetR, VersionControlServer vcs, bool Information)
        {
            if (workspace == null) { workspace = vcs.CreateWorkspace(Guid.NewGuid().ToString(), vcs.AuthenticatedUser); }
            // The changeset number is turned into text, e.g. 1234 becomes "1234", which
            // ParseSingleSpec reads as a changeset version.
            VersionSpec vsSource = ParseVersionSpec(ChangesetL.ToString(), workspace);
            VersionSpec vsTarget = ParseVersionSpec(ChangesetR.ToString(), workspace);
            return Diff(source, target, tfs,vsSource,vsTarget, vcs, Information);     
        }

        public static List<Ps2FilesDiff> Diff(string source, string target, TeamFoundationServer tfs, VersionSpec vsSource, VersionSpec vsTarget, VersionControlServer vcs, bool Information)
        {
            retour = new List<Ps2FilesDiff>();
            if (workspace == null) { workspace = vcs.CreateWorkspace(Guid.NewGuid().ToString(), vcs.AuthenticatedUser); }
            try
            {
                DisplayVersionDiff(source, target, vsSource, vsTarget, Information);
            }
            catch (TeamFoundationServerException tfe)
            {
                Console.Error.WriteLine(tfe.Message);
                PsLog.AddLog(null, tfe.ToString());
                // The rethrow skips the deletion below, so the workspace stays in the static field
                // and the next call reuses it. Exceptions of other types propagate the same way
                // without being logged.
                throw;
            }

            if (workspace != null)
            {
                workspace.Delete();
                workspace = null;
            }
            return retour;
        }

        private static VersionSpec ParseVersionSpec(string spec, Workspace workspace)
        {
            string user = workspace.VersionControlServer.TeamFoundationServer.AuthenticatedUserName;
            VersionSpec retspec = VersionSpec.ParseSingleSpec(spec, user);
            WorkspaceVersionSpec wspec = retspec as WorkspaceVersionSpec;
            // A workspace version spec that came without a workspace name is bound to the
            // temporary workspace.
            if (wspec != null && wspec.Name == null)
                wspec.Name = workspace.Name;
            return retspec;
        }

        private static void DisplayVersionDiff(string source, string target, VersionSpec version1, VersionSpec version2, bool Information)
        {
            ItemSet srcVersion = workspace.VersionControlServer.GetItems(source, version1, RecursionType.Full);
            ItemSet dstVersion = workspace.VersionControlServer.GetItems(target, version2, RecursionType.Full);
            Item[] srcItems = srcVersion.Items;
            Item[] dstItems = dstVersion.Items;
            List<PsFileDiff> sourceFiles = CreateList(srcItems, source);
            List<PsFileDiff> targetFiles = CreateList(dstItems, target);              
            string extension;
            IEnumerable<PsFileDiff> results;

            foreach (var dfd in sourceFiles)
            {
                if (dfd.Name != null)
                {
                    extension = System.IO.Path.GetExtension(dfd.Name);

                    // This is a deferred query: Count() and each First() call below re-run it
                    // against targetFiles. Each run returns the same first match because the list
                    // does not change in between.
                    results = from s in targetFiles
                              where s.Name == dfd.Name
                              && s.Folder == dfd.Folder
                              select s;

                    if (results.Count() > 0)
                    {
                        // A matched pair with an excluded extension adds no entry at all, unlike
                        // an unmatched file.
                        if (IsExtensionValide(extension))
                        {
                            dfd.Download();
                            results.First().Download();

                            retour.Add(Compare(dfd, results.First(),Information));

                            results.First().Dispose();
                        
                        }
                    }
                    else
                    {
                        // No target file shares this name and folder, so the source file is
                        // recorded alone with TypeDiff.Left and is not compared.
                        var temp = new Ps2FilesDiff();
                        temp.NameL = dfd;
                        temp.TDiff = TypeDiff.Left;
                        temp.Folder = dfd.Folder;
                        retour.Add(temp);
                    }
                }
            }

            // The second pass adds target files that have no source match, stored in NameL with
            // TypeDiff.Right. Matched pairs were already handled in the first pass.
            foreach (var dfd in targetFiles)
            {
                if (dfd.Name != null)
                {
                    results = from s in sourceFiles
                              where s.Name == dfd.Name
                              && s.Folder == dfd.Folder
                              select s;

                    if (results.Count() == 0)
                    {
                        var temp = new Ps2FilesDiff();
                        temp.NameL = dfd;
                        temp.TDiff = TypeDiff.Right;
                        temp.Folder = dfd.Folder;
                        retour.Add(temp);
                    }
                }
            }

        }

        /// <summary>
        /// Returns false when the extension is in the excluded list, e.g. ".docx" or ".png". The
        /// match is exact and case-sensitive, so ".JPG" counts as valid, and a file with no
        /// extension ("") is valid too.
        /// </summary>
        private static bool IsExtensionValide(string extension)
        {
            List<string> lExtentionInvalide = new List<string>();
            lExtentionInvalide.Add(".ppt");
            lExtentionInvalide.Add(".pptx");
            lExtentionInvalide.Add(".doc");
            lExtentionInvalide.Add(".docx");
            lExtentionInvalide.Add(".xsl");
            lExtentionInvalide.Add(".xslx");

            lExtentionInvalide.Add(".bmp");
            lExtentionInvalide.Add(".jpg");
            lExtentionInvalide.Add(".png");
            lExtentionInvalide.Add(".gif");

            var result = from ex in lExtentionInvalide
                         where ex == extension
                         select ex;

            if (result.Count() > 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private static List<PsFileDiff> CreateList(Item[] items, string source)
        {
            List<PsFileDiff> lpfd = new List<PsFileDiff>();

            foreach (Item i in items)
            {
                PsFileDiff pfd = new PsFileDiff();
                pfd.FolderSource = source;
                pfd.Item = i;
                lpfd.Add(pfd);
            }
            return lpfd;
        }

        /// <summary>
        /// Starts from TypeDiff.Identical and switches to TypeDiff.Diff when any span has a status
        /// other than NoChange. For example, one added line anywhere in the file makes the pair a
        /// Diff.
        /// </summary>
        private static Ps2FilesDiff Compare(PsFileDiff source, PsFileDiff target, bool Information)
        {

            Ps2FilesDiff p2f = new Ps2FilesDiff();
            p2f.NameL = source;
            p2f.NameR = target;
            p2f.Folder = source.Folder;
            p2f.ResultDiff = new List<DifferenceEngine.DiffResultSpan>();
            p2f.TDiff = TypeDiff.Identical;
            DifferenceEngine.DiffList_TextFile OriginalDiff = null;
            DifferenceEngine.DiffList_TextFile MyDiff = null;
            double TimeDiff = 0.0;

            // The local files are loaded outside the try, so a failure here propagates to the
            // caller instead of being logged.
            OriginalDiff = new DifferenceEngine.DiffList_TextFile(source.LocalFile);
            MyDiff = new DifferenceEngine.DiffList_TextFile(target.LocalFile);
            try
            {
                DifferenceEngine.DiffEngineLevel DiffLevel = DifferenceEngine.DiffEngineLevel.SlowPerfect;

                // setup and run the diff process
                DifferenceEngine.DiffEngine diffEngine = new DifferenceEngine.DiffEngine();
                TimeDiff = diffEngine.ProcessDiff(OriginalDiff, MyDiff, DiffLevel);
                var DiffReport = diffEngine.DiffReport();
                for (int l = 0; l < DiffReport.Count; l++)
                {
                    var diffItem = DiffReport[l] as DifferenceEngine.DiffResultSpan;
                    p2f.ResultDiff.Add(diffItem);

                }
                var Count = from v in p2f.ResultDiff
                            where v.Status != DifferenceEngine.DiffResultSpanStatus.NoChange
                            select v;

                if (Count.Count() > 0)
                {
                    p2f.TDiff = TypeDiff.Diff;
                }
                
                // Results receives the inputs, the report and the elapsed diff time only when
                // Information is true.
                if(Information){ p2f.Results(OriginalDiff, MyDiff, DiffReport, TimeDiff);}
                
            }
            catch (Exception ex)
            {
                // A failure inside the diff is logged and the partly filled object is returned, so
                // its TDiff may still read Identical.
                PsLog.AddLog(null, ex.ToString());
            }
            return p2f;
        }
    }
}
