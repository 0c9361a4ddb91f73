// Stand-in for the node's operation log writer: each entry is one line on standard output.
using System;

namespace Node.Core.API
{
    /// <summary>
    /// Writes operation log entries.
    /// </summary>
    public class Logging
    {
        /// <summary>
        /// Prints the log id, status, source and message of one entry.
        /// </summary>
        public void UpdateOperationLog(int opLogID, string status, string message, string source, bool completed)
        {
            Console.WriteLine(opLogID + " | " + status + " | " + source + " | " + message);
        }
    }
}
