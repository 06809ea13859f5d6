/*
 * Models one console line as an error, info or progress entry, each taking its colour and text
 * from its runtime type. The private constructor lets only the nested classes derive, so there are
 * exactly three kinds.
 */
using System;
using System.Globalization;
using Oblatix.ManicTime.Shared;

namespace CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    public class ConsoleEntry
    {
        private ConsoleEntry()
        {
        }

        /// <summary>
        /// Errors are red and progress is dark gray. Any other entry, which can only be Info, is
        /// gray.
        /// </summary>
        public ConsoleColor Color => this is Error ? ConsoleColor.Red : this is Progress ? ConsoleColor.DarkGray : ConsoleColor.Gray;

        /// <summary>
        /// Progress is printed in invariant culture, so 1500 shows as "1500" in every locale. The
        /// final cast to Info relies on there being only three subclasses.
        /// </summary>
        public string ToText(Options options)
            => this is Progress progress ? progress.Value.ToString(CultureInfo.InvariantCulture) : (this as Error)?.Message ?? ((Info)this).Message;

        public class Error : ConsoleEntry
        {
            public Error(string message)
            {
                this.Message = message;
            }

            public string Message { get; }
        }

        public class Info : ConsoleEntry
        {
            public Info(string message)
            {
                this.Message = message;
            }

            public string Message { get; }
        }

        public class Progress : ConsoleEntry
        {
            public Progress(int value)
            {
                Value = value;
            }

            public int Value { get; }
        }
    }
}
