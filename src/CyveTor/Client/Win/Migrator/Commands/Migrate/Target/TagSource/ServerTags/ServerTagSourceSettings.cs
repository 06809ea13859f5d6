namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.ServerTags
{
    /// <summary>
    /// New-format settings of a server tags source: the id of its server.
    /// </summary>
    public class ServerTagSourceSettings
    {
        public ServerTagSourceSettings(string serverId)
        {
            ServerId = serverId;
        }

        public string ServerId { get; }
    }
}
