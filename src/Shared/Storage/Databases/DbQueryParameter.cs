using System.Collections.Generic;

namespace Shared.Storage.Databases
{
    public class DbQueryParameter
    {
        private DbQueryParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }

        public static DbQueryParameter Create(string name, object value)
        {
            return new DbQueryParameter(name, value);
        }
    }

    /// <summary>
    /// The values of one row, in the order of the table's columns.
    /// </summary>
    public class DbRow
    {
        public DbRow(params object[] values)
        {
            Values = values;
        }

        public IReadOnlyList<object> Values { get; }
    }

    /// <summary>
    /// A table to insert into: its name as it goes into SQL (quoted when needed) and its columns.
    /// </summary>
    public class DbTable
    {
        public DbTable(string quotedName, params string[] columns)
        {
            Name = quotedName;
            Columns = columns;
        }

        public string Name { get; }
        public IReadOnlyList<string> Columns { get; }
    }
}
