using System;
using System.Collections.Generic;

namespace Solvorio.Common
{
    /// <summary>
    /// The framework's log: messages go to the trace output and are kept in Messages; logging can
    /// be suspended around saves.
    /// </summary>
    public static class Log
    {
        private static int suspended;
        private static readonly List<string> messages = new List<string>();

        public static IList<string> Messages
        {
            get { return messages; }
        }

        public static void SuspendLogging()
        {
            suspended++;
        }

        public static void ResumeLogging()
        {
            if (suspended > 0) suspended--;
        }

        public static void Write(string xMessage)
        {
            if (suspended > 0) return;
            messages.Add(xMessage);
            System.Diagnostics.Trace.WriteLine(xMessage);
        }
    }
}
