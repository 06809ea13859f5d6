using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// One server the old client knew; EncryptedPassword is as it was stored.
    /// </summary>
    public class SourceServer
    {
        public SourceServer()
        {
        }

        /// <summary>
        /// A row of the server table; a numeric ServerId also becomes Id.
        /// </summary>
        public SourceServer(string ServerId, string ServerName, string Url, string Username, string EncryptedPassword,
            bool IsDefault, DateTime? TimelineListOkOn, DateTime? TimelineListRequestedOn)
        {
            this.ServerId = ServerId;
            Id = int.TryParse(ServerId, out var id) ? id : 0;
            this.ServerName = ServerName;
            this.Url = Url;
            this.Username = Username;
            this.EncryptedPassword = EncryptedPassword;
            this.IsDefault = IsDefault;
            this.TimelineListOkOn = TimelineListOkOn;
            this.TimelineListRequestedOn = TimelineListRequestedOn;
        }

        public int Id { get; set; }
        public string ServerId { get; set; }
        public string ServerName { get; set; }
        public string Url { get; set; }
        public string Username { get; set; }
        public string EncryptedPassword { get; set; }
        public bool IsDefault { get; set; }
        public DateTime? TimelineListOkOn { get; set; }
        public DateTime? TimelineListRequestedOn { get; set; }
        public string Token { get; set; }
        public ServerLeftSideBarInfo LeftSideBarServerInfo { get; set; }
        public ApproveServerTagsType ApproveTagsType { get; set; }
    }

    /// <summary>
    /// What the side bar showed of a server.
    /// </summary>
    public class ServerLeftSideBarInfo
    {
    }
}
