/*
 * Holds the ids of plugin-owned time entries for one project on one day, keyed by an Index string
 * of the form "yyyy-MM-dd_projectId". CreateNew builds that key through CreateIndex and starts
 * with an empty id array. GetDate and GetProjectId split the key on '_' to recover its two parts.
 */
using System;
using System.Globalization;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    public class FreshBooksDailyTimeEntryPerProjectDocument
    {
        string[] _pluginOwnedTimeEntryIds;
        string _index;

        public string[] PluginOwnedTimeEntryIds
        {
            get { return _pluginOwnedTimeEntryIds; }
            set { _pluginOwnedTimeEntryIds = value; }
        }

        public string Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public DateTime GetDate()
        {
            // DateTime.Parse reads the date part with the current culture, while CreateIndex
            // writes it with the invariant culture.
            return DateTime.Parse(Index.Split('_')[0]);
        }

        public int GetProjectId()
        {
            // For an index ending in "_42" this returns 42; int.Parse throws when that part is not
            // an integer, and Split gives no second element when there is no '_'.
            return int.Parse(Index.Split('_')[1]);
        }

        public static string CreateIndex(string projectId, DateTime date)
        {
            return $"{date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}_{projectId}";
        }

        public static FreshBooksDailyTimeEntryPerProjectDocument CreateNew(string projectId, DateTime date)
        {
            FreshBooksDailyTimeEntryPerProjectDocument document = new FreshBooksDailyTimeEntryPerProjectDocument();

            document.PluginOwnedTimeEntryIds = new string[] { };
            document.Index = CreateIndex(projectId, date);

            return document;
        }      
    }

}
