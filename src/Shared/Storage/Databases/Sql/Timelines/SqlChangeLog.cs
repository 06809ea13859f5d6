/*
 * Pairs a change log with its storage key and converts it to and from its ChangeLogDto document
 * form, turning stored sequence numbers into RandomSequence values and back.
 */
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.Timelines.ChangeLogs;

namespace Shared.Storage.Databases.Sql.Timelines
{
    public sealed class SqlChangeLog
    {
        public SqlChangeLog(string key, ChangeLog changeLog)
        {
            Key = key;
            ChangeLog = changeLog;
        }

        public string Key { get; }

        public ChangeLog ChangeLog { get; }
    }

    public static class ChangeLogDtoEx
    {
        /// <summary>
        /// A null dto gives null, so a missing document reads as no change log; the dto's Key is
        /// passed both as the pair's key and as the first ChangeLog argument.
        /// </summary>
        public static SqlChangeLog ToChangeLog(ChangeLogDto dto)
            => dto == null
                ? null
                : new SqlChangeLog(dto.Key, new ChangeLog(dto.Key, ToSequence(dto.FirstSequence), ToSequence(dto.LastSequence), dto.MaxSequence));

        public static ChangeLogDto ToChangeLogDto(this SqlChangeLog changeLog)
            => new ChangeLogDto
            {
                Key = changeLog.Key,
                FirstSequence = changeLog.ChangeLog.FirstSequence?.Value,
                LastSequence = changeLog.ChangeLog.LastSequence?.Value,
                MaxSequence = changeLog.ChangeLog.MaxSequence
            };

        /// <summary>
        /// A missing sequence stays null; for example, a stored 42 becomes a RandomSequence built
        /// from 42.
        /// </summary>
        private static RandomSequence ToSequence(long? value) => value == null ? null : new RandomSequence(value.Value);
    }
}
