/*
 * Stores timesheets as documents in the shared document store. The constructor sets up the
 * mapping: the document's date comes from Day, and the store's id is copied into Id whenever
 * metadata is applied.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Timesheets
{
    /// <summary>
    /// Each timesheet is a document dated by its day; its Id is the store's.
    /// </summary>
    public class TimesheetDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public TimesheetDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            // The configuration is set in the constructor, before AddTimesheet can run.
            _documentDatabase.Configure(DocumentConfiguration.Create<Timesheet>()
                .DateSource(function: x => x.Day)
                .ApplyMetadata((x, metadata) =>
                {
                    // Any Id the caller set is replaced by the store's id.
                    x.Id = metadata.Id;
                    // Returns the same instance it changed, not a copy.
                    return x;
                }));
        }

        public Task AddTimesheet(Timesheet timesheet, CancellationToken cancellationToken)
        {
            // Returns the store's task, so a failed write reaches the caller through it.
            return _documentDatabase.CreateAsync(timesheet, cancellationToken);
        }
    }
}
