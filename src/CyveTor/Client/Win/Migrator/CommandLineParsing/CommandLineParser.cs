/*
 * Turns a raw argument array into a command word plus a case-insensitive map from switch names to
 * values. Parse takes the first argument as the command, then walks the rest with a shared cursor,
 * matching each against the supplied switch definitions. A matched switch that takes a value also
 * consumes the next argument. The result exposes the command, its reading as a CommandType, and
 * the map.
 */
namespace CyveTor.Client.Win.Migrator.CommandLineParsing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class CommandLineParser
    {
        /// <summary>
        /// Only switches in commandLineParameters are recognised, and any other argument is skipped
        /// silently. Example: {"migrate", "--dataDir", "C:\d", "--profiler", "x"} yields command
        /// "migrate", with "--dataDir" mapped to "C:\d" and "--profiler" to an empty string, while
        /// "x" is ignored.
        /// </summary>
        public static CommandLineParserResult Parse(string[] args, params CommandLineParameter[] commandLineParameters)
        {
            var source = new ArgumentSource();
            source.Values = args;

            // With no arguments there is no command, so the caller gets null instead of a result
            // and must check for it.
            if (source.Values.Length < 1)
            {
                return null;
            }

            var command = source.Values[0];

            Dictionary<string, string> parameters = null;
            ParseCursor parseCursor = null;

            parseCursor = new ParseCursor();
            parameters = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // Start after the command word at index 0.
            parseCursor.Index = 1;
            parseCursor.Source = source;

            for (; parseCursor.Index < parseCursor.Source.Values.Length; ++parseCursor.Index)
            {
                // current parameter
                var parameter = commandLineParameters.FirstOrDefault(parseCursor.MatchesCurrentArgument);
                // Matching compares names ignoring case under the invariant culture, so
                // "--DATADIR" also matches.
                if (parameter != null)
                {
                    string value = null;
                    if (!parameter.HasValue)
                    {
                        value = string.Empty;
                    }
                    else
                    {
                        var index = parseCursor.Index;
                        ++index;
                        // A value switch given as the last argument has nothing to read, so value
                        // stays null and the switch is dropped. Advancing the cursor here, plus
                        // the loop increment, skips the value, so a value spelled like a switch is
                        // never matched as one.
                        if (parseCursor.Source.Values.Length > index)
                        {
                            value = parseCursor.Source.Values[index];
                            ++parseCursor.Index;
                        }
                    }

                    if (value != null)
                    {
                        // The first occurrence wins: repeats are ignored instead of making Add
                        // throw on a duplicate key.
                        if (!parameters.ContainsKey(parameter.Name))
                        {
                            parameters.Add(parameter.Name, value);
                        }
                    }
                }
            }

            return new CommandLineParserResult(command, parameters);
        }

        internal sealed class ArgumentSource
        {
            public string[] Values;
        }

        /// <summary>
        /// Holds the position shared by the loop and the match predicate, so the FirstOrDefault
        /// callback reads the current argument.
        /// </summary>
        internal sealed class ParseCursor
        {
            public int Index;
            public ArgumentSource Source;

            internal bool MatchesCurrentArgument(CommandLineParameter parameter)
            {
                return string.Equals(parameter.Name, Source.Values[Index], StringComparison.InvariantCultureIgnoreCase);
            }
        }
    }

    public enum CommandType
    {
        Auto,
        Manual
    }

    /// <summary>
    /// When built by Parse, Parameters is keyed by full switch names with their dashes, such as
    /// "--dataDir", and lookups ignore case.
    /// </summary>
    public class CommandLineParserResult
    {
        private readonly string command;
        private readonly IReadOnlyDictionary<string, string> parameters;

        public string Command
        {
            get { return command; }
        }

        /// <summary>
        /// The command read as a CommandType name, ignoring case; anything else is Auto.
        /// </summary>
        public CommandType Type => Enum.GetNames(typeof(CommandType)).Any(n => string.Equals(n, command, StringComparison.OrdinalIgnoreCase))
            ? (CommandType)Enum.Parse(typeof(CommandType), command, true)
            : CommandType.Auto;

        public IReadOnlyDictionary<string, string> Parameters
        {
            get { return parameters; }
        }

        public CommandLineParserResult(string command, IReadOnlyDictionary<string, string> parameters)
        {
            this.command = command;
            this.parameters = parameters;
        }
    }
}
