namespace Oblatix.ManicTime.Shared.AppSettings
{
    /// <summary>
    /// The server the client uses when none is configured; the migrator has no default server, so ServerUrl is null.
    /// </summary>
    public sealed class ServerDefaults
    {
        public static readonly ServerDefaults Instance = new ServerDefaults();

        public string ServerUrl { get; }
    }
}
