using System;

namespace CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    public class ConsoleEntry
    {
        /// <summary>
        /// The private constructor means only the nested Error, Info and Progress types can derive,
        /// so callers can switch over a closed set.
        /// </summary>
        private ConsoleEntry()
        {
        }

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
            /// <summary>
            /// Value is an int unit chosen by the caller; this type places no range on it.
            /// </summary>
            public Progress(int value)
            {
                Value = value;
            }

            public int Value { get; }
        }
    }
}
