/*
 * Wraps the keyed duration list so the whole list is stored as one document; the list can be null
 * when the source had none.
 */
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastTimerDurations
    {
        public LastTimerDurations(List<LastDurationKeyValuePair> durationList)
        {
            DurationList = durationList;
        }

        public List<LastDurationKeyValuePair> DurationList { get; set; }
    }
}
