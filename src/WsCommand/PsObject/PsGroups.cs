/*
 * Plain data for a group: its display name and a list of members, each with a display name and
 * account name.
 */
using System.Collections.Generic;

namespace PowerShell.Host.PsTFS.CdmLet.PsObject
{
    public class PsGroups
    {
        public string DisplayName { get; set; }
        public List<PsMember> Members { get; set; }
    }

    public class PsMember
    {
        public string DisplayName { get; set; }
        public string AccountName { get; set; }
    }
}
