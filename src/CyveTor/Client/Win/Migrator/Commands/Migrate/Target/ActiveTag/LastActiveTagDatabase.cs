/*
 * Converts old "last active tag" records into their new types and writes each one as a document
 * through a single DocumentDatabase. The constructor registers all four new types with that
 * database, so registration has happened before any Save or Update method can run on the instance.
 * Each Save method maps source fields into a new object and hands it to the matching Update
 * method. Despite their names, the Update methods only call CreateAsync and never read or change
 * an existing document.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastActiveTagDatabase 
    {
        private readonly DocumentDatabase _documentDatabase;


        public LastActiveTagDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            // Each of the four types stored by the Update methods gets its own configuration, so a
            // new stored type needs a matching line here.
            documentDatabase.Configure(DocumentConfiguration.Create<LastActiveTagController>());
            documentDatabase.Configure(DocumentConfiguration.Create<LastStopwatchTag>());
            documentDatabase.Configure(DocumentConfiguration.Create<LastPomodoroTag>());
            documentDatabase.Configure(DocumentConfiguration.Create<LastTimerDurations>());
        }

        public async Task UpdateLastActiveTagControllerAsync(LastActiveTagController lastActiveTagController, CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // context; the same holds for the other Update methods.
            await _documentDatabase.CreateAsync(lastActiveTagController, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastStopwatchTagAsync(LastStopwatchTag lastStopwatchTag, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastStopwatchTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastPomodoroTagAsync(LastPomodoroTag lastPomodoroTag, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastPomodoroTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastTimerDurationsAsync(LastTimerDurations lastTimerDurations, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastTimerDurations, cancellationToken).ConfigureAwait(false);
        }

        // The Save methods convert an old value to its new type and store it through the matching
        // Update method.
        public Task SaveLastActiveTag(SourceLastActiveTagController source, CancellationToken cancellationToken)
        {
            return UpdateLastActiveTagControllerAsync(new LastActiveTagController(source.LastTags, source.LastNotes), cancellationToken);
        }

        public Task SaveLastStopwatchTag(SourceLastStopwatchTag source, CancellationToken cancellationToken)
        {
            return UpdateLastStopwatchTagAsync(new LastStopwatchTag(source.LastTags, source.LastNotes), cancellationToken);
        }

        public Task SaveLastTimerDurations(SourceLastTimerDurations source, CancellationToken cancellationToken)
        {
            // A null source list makes the ?. chain yield null, so DurationList is null rather
            // than empty; otherwise each entry becomes one pair, e.g. three source entries give a
            // three-item list in the same order.
            return UpdateLastTimerDurationsAsync(new LastTimerDurations(source.LastTimerDurationList?
                .Select(d => new LastDurationKeyValuePair(d.Key, d.Value)).ToList()), cancellationToken);
        }

        public Task SaveLastPomodoroTag(SourceLastPomodoroTag source, CancellationToken cancellationToken)
        {
            // The source's four flat work and break fields are grouped into two pairs, with the
            // work pair first to match the LastPomodoroTag constructor.
            return UpdateLastPomodoroTagAsync(new LastPomodoroTag(new TagNoteCombination(source.LastWorkTags, source.LastWorkNotes),
                new TagNoteCombination(source.LastBreakTags, source.LastBreakNotes)), cancellationToken);
        }
    }
}
