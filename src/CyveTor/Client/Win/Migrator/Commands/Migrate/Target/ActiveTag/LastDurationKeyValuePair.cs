/*
 * Holds one timer duration under a string key; LastTimerDurations keeps a list of these.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastDurationKeyValuePair
    {
        public LastDurationKeyValuePair(string key, TimeSpan value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public TimeSpan Value { get; set; }
    }
}
