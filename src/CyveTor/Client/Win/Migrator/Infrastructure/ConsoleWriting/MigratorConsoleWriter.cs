/*
 * Serializes console output from concurrent callers with one shared lock, so each entry's text and
 * colour are written together.
 */
using Oblatix.ManicTime.Shared;

namespace CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    public static class MigratorConsoleWriter
    {
        private static readonly object writeLock = new object();

        public static void Write(ConsoleEntry entry)
        {
            lock (writeLock)
            {
                ConsoleWriter.WriteLine(entry.ToText(Options.Console), entry.Color);
            }
        }
    }
}
