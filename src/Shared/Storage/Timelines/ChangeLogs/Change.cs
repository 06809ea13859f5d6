using System.Collections.Generic;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>
    /// Position of a change in its log; values increase by one from 1.
    /// </summary>
    public sealed class RandomSequence
    {
        public static readonly RandomSequence First = new RandomSequence(1);

        public RandomSequence(long value)
        {
            Value = value;
        }

        public long Value { get; }
    }

    public static class RandomSequenceExtensions
    {
        /// <summary>
        /// Accepts null, which stands for an empty log, and then returns First.
        /// </summary>
        public static RandomSequence GetNext(this RandomSequence sequence)
            => sequence == null ? RandomSequence.First : new RandomSequence(sequence.Value + 1);
    }

    public enum OperationType
    {
        Add
    }

    public sealed class ChangeOperation
    {
        public static readonly ChangeOperation Add = new ChangeOperation(OperationType.Add);

        private ChangeOperation(OperationType operationType)
        {
            OperationType = operationType;
        }

        public OperationType OperationType { get; }
    }

    /// <summary>
    /// Read-only column values of one entity.
    /// </summary>
    public sealed class ChangeValues
    {
        public ChangeValues(IReadOnlyDictionary<string, object> values)
        {
            Values = values;
        }

        public IReadOnlyDictionary<string, object> Values { get; }

        /// <summary>
        /// An id list reads as its ids joined by underscores, the form a group list key takes.
        /// </summary>
        public object this[string column] => Values[column] is int[] ids ? string.Join("_", ids) : Values[column];

        public T GetValue<T>(string column) => (T)Values[column];
    }

    /// <summary>
    /// One added entity; migrated rows are always additions.
    /// </summary>
    public sealed class Change
    {
        public Change(RandomSequence sequence, EntityTypes type, int entityId, ChangeValues values)
        {
            Sequence = sequence;
            Type = type;
            EntityId = entityId;
            Values = values;
        }

        public RandomSequence Sequence { get; }

        public EntityTypes Type { get; }

        public int EntityId { get; }

        public ChangeValues Values { get; }

        public ChangeOperation Operation => ChangeOperation.Add;

        /// <summary>
        /// Entity ids are handed out in log order, so the id also orders the changes.
        /// </summary>
        public int SortKey => EntityId;
    }

    /// <summary>
    /// The range of sequences a log holds; both ends are null while it is empty.
    /// </summary>
    public sealed class ChangeLog
    {
        public ChangeLog(string key, RandomSequence firstSequence, RandomSequence lastSequence, int maxSequence)
        {
            Key = key;
            FirstSequence = firstSequence;
            LastSequence = lastSequence;
            MaxSequence = maxSequence;
        }

        public string Key { get; }

        public RandomSequence FirstSequence { get; }

        public RandomSequence LastSequence { get; }

        public int MaxSequence { get; }
    }

    public sealed class Pair<T1, T2>
    {
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; }

        public T2 Second { get; }
    }

    public sealed class Triple<T1, T2, T3>
    {
        public Triple(T1 first, T2 second, T3 third)
        {
            First = first;
            Second = second;
            Third = third;
        }

        public T1 First { get; }

        public T2 Second { get; }

        public T3 Third { get; }
    }
}
