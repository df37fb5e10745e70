/*
 * Keeps log messages in one static list shared by the whole process; AddLog stores a message only
 * while bLog is true and does not use sender, and GetLog returns the messages as a new array.
 */
using System.Collections.Generic;

namespace PowerShell.Host.PsTFS.CdmLet.PsObject
{
    public class PsLog
    {
        public static bool bLog = false;

        private static List<string> _log = new List<string>();

        public static void AddLog(object sender, string message)
        {
            if (bLog)
                _log.Add(message);
        }

        public static void AddLog(string message)
        {
            AddLog(null, message);
        }

        public static string[] GetLog()
        {
            return _log.ToArray();
        }
    }
}
