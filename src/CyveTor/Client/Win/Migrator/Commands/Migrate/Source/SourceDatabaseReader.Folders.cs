/*
 * Streams folder rows from the source database as SourceFolder objects. The public method fills a
 * looked-up query template with an owner count, while the private one selects given folder ids
 * joined to their filenames. Both check cancellation before opening a scope and connection and
 * again before each row; as iterators they hold both open until enumeration ends or is disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
   public partial class SourceDatabaseReader
   {
      public IEnumerable<SourceFolder> GetFolders(CancellationToken cancelToken, int ownerCount)
      {
         cancelToken.ThrowIfCancellationRequested();
         using (ScopeFactory.Create(StringResolver.LookupString(2233), null))
         using (var connection = OpenConnection(cancelToken))
         {
            // ownerCount fills placeholder {0} of the resolved template.
            var query = string.Format(StringResolver.LookupString(2827), ownerCount);

            foreach (var folderParameters in connection.Query(query))
            {
               cancelToken.ThrowIfCancellationRequested();
               // Columns map by position: id, name, search type, filename.
               yield return new SourceFolder(
                  Convert.ToInt32(folderParameters[0]),
                  Convert.ToString(folderParameters[1], null),
                  Convert.ToInt32(folderParameters[2]),
                  Convert.ToString(folderParameters[3], null));
            }
         }
      }

      private IEnumerable<SourceFolder> GetFolders(CancellationToken cancelToken, int[] ids)
      {
         cancelToken.ThrowIfCancellationRequested();
         using (ScopeFactory.Create(StringResolver.LookupString(2233), null))
         using (var connection = OpenConnection(cancelToken))
         {
            // For ids {3, 7} this gives "3,7", so the filter reads IN (3,7).
            var letters = string.Join(",", ids);
            // The left join keeps folders without a filename, and a folder with several filenames
            // yields one row each, kept adjacent by the ordering.
            var query = @"
               SELECT m.MainFolderId, m.Name, m.SearchType, fn.Filename"
                  + " FROM MainFolder m"
                  + " LEFT OUTER JOIN FolderFilename fn ON fn.MainFolderId=m.MainFolderId "
                  + $"WHERE m.MainFolderId IN ({letters}) "
                  + "ORDER BY m.MainFolderId";

            foreach (var folderParameters in connection.Query(query))
            {
               cancelToken.ThrowIfCancellationRequested();
               yield return new SourceFolder(
                  Convert.ToInt32(folderParameters[0]),
                  Convert.ToString(folderParameters[1], null),
                  Convert.ToInt32(folderParameters[2]),
                  Convert.ToString(folderParameters[3], null));
            }
         }
      }
   }
}
