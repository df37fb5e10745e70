/*
 * Plain property bags with no behaviour. StructureSC and StructureBuild use the ItemType and
 * BuildStatus enums from the Team Foundation version control and build clients, and the other
 * classes hold only strings and ints.
 */
using System;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace PowerShell.Host.PsTFS.CdmLet.PsObject
{
    public class StructureBase
    {
        public string Alias { get; set; }
        public string Element { get; set; }
    }

    public class StructureWorkitem
    {
        public int Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Type holds the work item type as a string, not as a WorkItemType object.
        /// </summary>
        public string Type { get; set; }
        public string State { get; set; }
        public string Reason { get; set; }
    }

    public class StructureWorkitemType
    {
        public string Name { get; set; }
    }

    public class StructureProject
    {
        public string Name { get; set; }
    }

    public class StructureSC
    {
        public string Name { get; set; }
        public ItemType ItemType { get; set; }
    }

    public class StructureBuild
    {
        public string Agent { get; set; }
        public string Definition { get; set; }
        public bool Finished { get; set; }
        /// <summary>
        /// If FinishTime is never set, it stays at DateTime.MinValue, because a DateTime can't be
        /// null.
        /// </summary>
        public DateTime FinishTime { get; set; }
        public string Number { get; set; }
        public string Server { get; set; }
        public BuildStatus Status { get; set; }
    }
}
