/*
 * Holds a workspace's pending-change summary: its name, its owner, its computer and the list of
 * pending files. These are exposed through plain properties with no logic of their own.
 */
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Provider;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.Client;
  
namespace PowerShell.Host.PsTFS.CdmLet.PsObject
{
    public class PsPendingStatus
    {
        #region Variable privés

        private string _name;
        private string _ownerName;
        private string _computer;

        /// <summary>
        /// Starts as an empty list, so LFilePending and ListFile return a usable list unless a
        /// caller assigns null through the setter.
        /// </summary>
        private List<PsFilePending> _lFilePending = new List<PsFilePending>();

        #endregion

        #region Propriétés

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string OwnerName
        {
            get
            {
                return _ownerName;
            }
            set
            {
                _ownerName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the computer that hosts this Workspace
        /// </summary>
        public string Computer
        {
            get
            {
                return _computer;
            }
            set
            {
                _computer = value;
            }
        }

        /// <summary>
        /// The setter replaces the whole list, so references that callers kept earlier still point
        /// at the old list.
        /// </summary>
        public List<PsFilePending> LFilePending
        {
            get
            {
                return _lFilePending;
            }
            set
            {
                _lFilePending = value;
            }
        }

        /// <summary>
        /// Returns the same list instance as LFilePending, not a copy, so items added through
        /// either one are visible through both.
        /// </summary>
        public List<PsFilePending> ListFile()
        {
            return _lFilePending;
        }

        #endregion

    }
}
