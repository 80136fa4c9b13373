// Stand-in for the meter and its protocol library ce308.Prot. No port is opened: the meter's memory
// is a text file, one line per command that it answers, written as the plug-in sends the command,
// then each reply value in parentheses. A line whose argument is * answers every argument of that
// command that has no line of its own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ce308.Prot
{
    public static class dll
    {
        /// <summary>The memory file that the next session reads.</summary>
        public static string MemoryFile;
        public static List<string> valuesArr = new List<string>();
        static List<string> memory = new List<string>();
        static bool open;

        public static void OpenSesWhithIdentif(SESSION session, bool identify)
        {
            memory = new List<string>(File.ReadAllLines(MemoryFile));
            open = true;
        }

        public static void CloseSes()
        {
            open = false;
        }

        /// <summary>Replaces valuesArr with the reply to cmd; throws where the meter does not answer.</summary>
        public static void Read(string cmd)
        {
            if (!open) throw new InvalidOperationException("no session is open for " + cmd);
            string any = cmd.Substring(0, cmd.IndexOf('(') + 1) + "*)";
            string line = memory.Find(l => l.StartsWith(cmd)) ?? memory.Find(l => l.StartsWith(any));
            if (line == null) throw new IOException("the meter does not answer " + cmd);
            string reply = line.Substring(line.StartsWith(cmd) ? cmd.Length : any.Length);
            valuesArr = new List<string>(reply.Substring(1, reply.Length - 2).Split(new[] { ")(" }, StringSplitOptions.None));
        }

        /// <summary>A DLMS meter holds the clock object.</summary>
        public static bool IsDLMS()
        {
            return memory.Exists(l => l.StartsWith("0.0.1.0.0.255("));
        }

        /// <summary>Reads a clock object (interface class 8): its date and time.</summary>
        public static DateTime dlms_ReaIC8(SESSION session, string obis)
        {
            Read(obis);
            return DateTime.Parse(valuesArr[0], CultureInfo.InvariantCulture);
        }
    }
}
