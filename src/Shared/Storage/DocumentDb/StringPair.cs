namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// A document that is only a key.
    /// </summary>
    public class StringPair
    {
        public string Key { get; set; }
    }
}
