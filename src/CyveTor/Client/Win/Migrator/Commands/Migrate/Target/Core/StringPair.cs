namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    /// <summary>
    /// A document stored under its Key.
    /// </summary>
    public class StringPair
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
