/*
 * Plain data holders with settable properties and no behaviour: tag lists with notes, separate
 * work and break tag sets, and a list of named durations.
 */
using System;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    /// <summary>
    /// A key with a TimeSpan. Because SourceLastTimerDurations keeps these in a list, duplicate
    /// keys are possible.
    /// </summary>
    public class SourceLastDurationKeyValuePair
    {
        public string Key { get; set; }
        public TimeSpan Value { get; set; }
    }

    /// <summary>
    /// Work and break periods each keep their own tags and notes.
    /// </summary>
    public class SourceLastPomodoroTag
    {
        public string[] LastWorkTags { get; set; }
        public string LastWorkNotes { get; set; }
        public string[] LastBreakTags { get; set; }
        public string LastBreakNotes { get; set; }
    }

    /// <summary>
    /// The tags and notes the tag controller used last.
    /// </summary>
    public class SourceLastActiveTagController
    {
        public string[] LastTags { get; set; }
        public string LastNotes { get; set; }
    }

    public class SourceLastStopwatchTag
    {
        public string[] LastTags { get; set; }
        public string LastNotes { get; set; }
    }
    
    public class SourceLastTimerDurations
    {
        public List<SourceLastDurationKeyValuePair> LastTimerDurationList { get; set; }
    }
}
