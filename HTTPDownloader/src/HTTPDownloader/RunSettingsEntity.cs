namespace HTTPDownloader
{
    /// <summary>
    /// The downloader's command line: -url address, -path file, -ppid parent process id,
    /// -ft attempts, -realtime and -synch.
    /// </summary>
    static class RunSettingsEntity
    {
        /// <summary>
        /// Also set by the parent's Web403Forbidden_Sync message, with a fresh address.
        /// </summary>
        internal static string Url { get; set; }
        internal static string SavePath { get; private set; }
        internal static int ParentProcessId { get; private set; }
        /// <summary>
        /// Ends the downloader when its parent process is gone.
        /// </summary>
        internal static bool IsProcessSynchEnabled { get; private set; }
        internal static bool IsRealTimeStream { get; private set; }
        /// <summary>
        /// How many attempts the download gets.
        /// </summary>
        internal static int FaultTolerance { get; private set; } = 5;

        /// <summary>
        /// Reads the options in order. A malformed number throws, and what was read before it stays.
        /// </summary>
        internal static void Initialize(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-url": Url = args[++i]; break;
                    case "-path": SavePath = args[++i]; break;
                    case "-ppid": ParentProcessId = int.Parse(args[++i]); break;
                    case "-ft": FaultTolerance = int.Parse(args[++i]); break;
                    case "-realtime": IsRealTimeStream = true; break;
                    case "-synch": IsProcessSynchEnabled = true; break;
                }
            }
        }
    }
}
