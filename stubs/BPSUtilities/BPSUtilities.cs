// Stand-in for BPSUtilities, the outside utility library that 004 and 005 log through.
// Only the members those files call. WriteLog appends a timestamped line to the log file named by
// the setting DALVERIO_LOG (default: dalverio.log in the temp folder).
using System;
using System.IO;

public static class BPSUtilities
{
    private static readonly object s_lock = new object();

    public static string LogFile
    {
        get
        {
            string file = Environment.GetEnvironmentVariable("DALVERIO_LOG");
            return string.IsNullOrEmpty(file) ? Path.Combine(Path.GetTempPath(), "dalverio.log") : file;
        }
    }

    public static void WriteLog(string message)
    {
        lock (s_lock)
        {
            File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}", DateTime.Now, message, Environment.NewLine));
        }
    }

    /// <summary>The items of a separated list, each its own key and value; blanks and repeats are dropped.</summary>
    public static System.Collections.Generic.SortedList<string, string> BuildListFromString(string list, string separator)
    {
        System.Collections.Generic.SortedList<string, string> items = new System.Collections.Generic.SortedList<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (string item in (list ?? "").Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries))
            if (item.Trim().Length > 0)
                items[item.Trim()] = item.Trim();
        return items;
    }

    /// <summary>A yes/no setting: the environment variable DALVERIO_<name> is true, 1 or yes.</summary>
    public static bool GetBooleanSetting(string name)
    {
        string value = (Environment.GetEnvironmentVariable("DALVERIO_" + name) ?? "").Trim().ToLowerInvariant();
        return value == "true" || value == "1" || value == "yes";
    }

    public static void WriteLog(string format, params object[] args)
    {
        WriteLog(args == null || args.Length == 0 ? format : string.Format(format, args));
    }
}
