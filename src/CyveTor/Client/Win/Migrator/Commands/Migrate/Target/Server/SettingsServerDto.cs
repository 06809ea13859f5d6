/*
 * Describes one server as the new settings store it. Equality compares every value, with
 * Activities compared element by element.
 */
using System.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server
{
    /// <summary>
    /// One server in the new settings; equal when every value is equal.
    /// </summary>
    public class SettingsServerDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool IsMainServer { get; set; }
        public string[] Activities { get; set; }

        public override bool Equals(object obj)
        {
            return obj is SettingsServerDto other && Id == other.Id && Name == other.Name && Url == other.Url
                && Username == other.Username && Password == other.Password && IsMainServer == other.IsMainServer
                && (Activities == other.Activities || Activities != null && other.Activities != null && Activities.SequenceEqual(other.Activities));
        }

        public override int GetHashCode()
        {
            // Only Id and Url feed the hash. Both take part in Equals, so equal servers always
            // hash alike, and null hashes like the empty string.
            return (Id ?? string.Empty).GetHashCode() ^ (Url ?? string.Empty).GetHashCode();
        }
    }
}
