/*
 * Defines the fixed set of recognised command-line switches and collects them in one array for the
 * parser. Each switch is a name plus a flag saying whether the next argument is its value.
 */
namespace CyveTor.Client.Win.Migrator.CommandLineParsing
{
    public class CommandLineParameter
    {
        private readonly string name;
        /// <summary>
        /// When false the switch stands alone: the parser records it with an empty string as its
        /// value and leaves the following argument alone.
        /// </summary>
        private readonly bool hasValue;

        public string Name
        {
            get { return name; }
        }

        public bool HasValue
        {
            get { return hasValue; }
        }

        public CommandLineParameter(string name, bool hasValue)
        {
            this.name = name;
            this.hasValue = hasValue;
        }
    }

    public static class CommandLineParameters
    {
        public static readonly CommandLineParameter DataDir;
        public static readonly CommandLineParameter LogsDir;
        public static readonly CommandLineParameter TempDir;
        public static readonly CommandLineParameter Profiler;
        public static readonly CommandLineParameter Password;
        public static readonly CommandLineParameter SourceDatabaseFile;
        /// <summary>
        /// Lists every switch declared above, in declaration order; a new field that is not also
        /// added here is not matched by callers that pass this array to the parser.
        /// </summary>
        public static readonly CommandLineParameter[] All;

        /// <summary>
        /// Fields are assigned before the array is built, so All holds these same instances and
        /// none of its entries is null.
        /// </summary>
        static CommandLineParameters()
        {
            DataDir = new CommandLineParameter("--dataDir", true);
            LogsDir = new CommandLineParameter("--logsDir", true);
            TempDir = new CommandLineParameter("--tempDir", true);
            // Profiler is the only switch without a value.
            Profiler = new CommandLineParameter("--profiler", false);
            Password = new CommandLineParameter("--password", true);
            SourceDatabaseFile = new CommandLineParameter("--sourceDatabaseFile", true);

            All = new[]
                      {
                          DataDir,
                          LogsDir,
                          TempDir,
                          Profiler,
                          Password,
                          SourceDatabaseFile
                      };
        }
    }
}
