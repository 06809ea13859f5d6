/*
 * Part of a startup service that moves data out of a source database. It stores the source's
 * migration id in the settings, splits the stored servers into a main server and the others, and
 * collects change-log entries for the document and computer-usage schemas. The settings are passed
 * by ref and replaced with each AddOrUpdate result, so callers see every update. Each step runs
 * inside a named ApplicationLog operation. Change collection first finds the required folders or
 * groups by key hash and stops with an error if any is missing. It then hands each one to
 * MigrateFolderChanges or MigrateSingleGroupChanges, which share one change list, random sequence
 * and counter passed by ref.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.ApplicationLogging;
using Oblatix.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server;
using Newtonsoft.Json;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using Shared.ValidatableTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

internal partial class MigrationStartupService : IStartupService
{
#region Migrations

    /// <summary>
    /// Reads the "timeline2" migration id from the source and records it as "LastMigrationId". The
    /// settings keep their old value when no usable id is found.
    /// </summary>
    private void StoreSourceVersion(ref DynamicSettings settings,
        CancellationToken cancellationToken)
    {
        using (ApplicationLog.BeginOperation("Resolve migration info", null))
        {
            int? migrationId = sourceDatabaseReader.ReadMigrationId(
                "timeline2",
                cancellationToken);

            // Null and 0 both count as no migration, so an id of 0 is never stored.
            if (migrationId == null || migrationId == 0)
                return;

            settings = settings.AddOrUpdate(
                "LastMigrationId",
                migrationId.Value);
        }
    }

#endregion
#region Settings

    /// <summary>
    /// Puts the source server settings into the settings as "Id", which holds the main server, and
    /// "Servers", which holds the rest. It also records the existing settings id on migrationInfo.
    /// </summary>
    private void SelectServerSettings(
        MigrationInfo migrationInfo,
        ref DynamicSettings settings,
        CancellationToken cancellationToken)
    {
        using (ApplicationLog.BeginOperation("Migrate SERVER settings", null))
        {
            var serverSettings = sourceDatabaseReader.ReadServerSettings(
                cipher,
                migrationInfo,
                cancellationToken);

            // Item1 is the existing settings id and Item2 is the server collection.
            var existingId = serverSettings.Item1;
            var servers = serverSettings.Item2;

            // With no servers, the method returns before ExistingServerSettingsId is set, so
            // migrationInfo is left untouched.
            if (!servers.Any())
                return;

            migrationInfo.ExistingServerSettingsId = existingId;

            // First throws if no server is flagged IsMainServer. If several are flagged, only the
            // first becomes main. For example, servers A (main), B and C give Id = A and Servers =
            // [B, C]. Except also drops repeated entries among the remaining servers.
            var mainServer = servers.First(s => s.IsMainServer);
            var otherServers = servers.Except(new[] { mainServer }).ToArray();

            settings = settings.AddOrUpdate("Id", mainServer);
            settings = settings.AddOrUpdate("Servers", otherServers);
        }
    }

#endregion
#region Change logs

    /// <summary>
    /// Picks the work by exact, case-sensitive schema name. Only the computer-usage branch uses
    /// changelogSchema, groupIdMap, namesById and idsByName. Any other schema yields an empty
    /// array.
    /// </summary>
    private Change[] GetSchemaChanges(
        string schemaName,
        ChangeLogSchema changelogSchema,
        Dictionary<int, int> changeLogBaseFolders,
        Dictionary<int, int> groupIdMap,
        Dictionary<int, string> namesById,
        Dictionary<string, int> idsByName,
        CancellationToken cancellationToken)
    {
        using (ApplicationLog.BeginOperation("Migrate Base CHANGE LOGS", null))
        {
            if (string.Equals(schemaName, ChangeLogSchemas.Document.Name))
            {
                // The order of these keys sets the migration order: WebSites folder changes come
                // before Files.
                string[] folderKeys = new[]
                {
                    DocumentFolderKeys.GetKeyHash(DocumentFolderKeys.WebSites),
                    DocumentFolderKeys.GetKeyHash(DocumentFolderKeys.Files)
                };
                var foldersById = sourceDatabaseReader.ReadFoldersByKey(folderKeys, cancellationToken)
                    .ToDictionary(s => s.Id);
                // Missing keys are turned into display keys so the error lists readable names
                // rather than hashes.
                string[] missingFolderKeys = folderKeys
                    .Where(key => foldersById.Values.All(f => f.KeyHash != key))
                    .Select(DocumentFolderKeys.GetDisplayKeyFromKeyHash)
                    .ToArray();

                if (missingFolderKeys.Any())
                    throw Ensure.Exception.InvalidOperation(
                        $"Unable to migrate document changelog, missing folders given keys {string.Join(", ", missingFolderKeys)} "
                    );

                List<Change> changes = new List<Change>();
                // Both start fresh and are passed by ref, so each folder continues from the
                // sequence and counter left by the folder before it.
                RandomSequence randomSequence = null;
                int i = 0;

                // First cannot fail here because the check above has already rejected any missing
                // key.
                foreach (var folder in folderKeys
                    .Select(key => foldersById.Values.First(f => f.KeyHash == key)))
                {
                    MigrateFolderChanges(
                        schemaName,
                        folder.Id,
                        changeLogBaseFolders,
                        foldersById,
                        changes,
                        ref randomSequence,
                        ref i);
                }

                return changes.ToArray();
            }

            if (string.Equals(schemaName, ChangeLogSchemas.ComputerUsage.Name))
            {
                string[] groupKeys = new[]
                {
                    ComputerUsageKeys.GetKeyHash(ComputerUsageKeys.Active),
                    ComputerUsageKeys.GetKeyHash(ComputerUsageKeys.Away),
                    ComputerUsageKeys.GetKeyHash(ComputerUsageKeys.SessionLocked),
                    ComputerUsageKeys.GetKeyHash(ComputerUsageKeys.PowerOff)
                };
                // ToDictionary throws if the reader returns two groups with the same id.
                var groupsById = sourceDatabaseReader.ReadGroupsByKey(groupKeys, cancellationToken)
                    .ToDictionary(s => s.Id);
                string[] missingFolderKeys = groupKeys
                    .Where(key => groupsById.Values.All(g => g.KeyHash != key))
                    .Select(ComputerUsageKeys.GetDisplayKeyFromKeyHash)
                    .ToArray();

                if (missingFolderKeys.Any())
                    throw Ensure.Exception.InvalidOperation(
                        $"Unable to migrate computer usage changelog, missing folders given keys {string.Join(", ", missingFolderKeys)} "
                    );

                var changes = new List<Change>();
                RandomSequence randomSequence = null;
                var j = 0;
                // Only folder ids that are not yet keys of changeLogBaseFolders are read, and the
                // read is skipped entirely when there are none.
                var uniqueIds = groupsById.Values.Where(gbg => gbg.FolderId.HasValue).Select(gbg => gbg.FolderId.Value)
                    .Distinct()
                    .Where(id => !changeLogBaseFolders.ContainsKey(id))
                    .ToArray();
                // Stays empty when every group's folder is already a change-log base folder or no
                // group has a folder.
                var sourceFoldersById = new Dictionary<int, SourceFolder>();

                if (uniqueIds.Any())
                    sourceFoldersById.AddRange(sourceDatabaseReader.ReadSourceFolders(
                        uniqueIds,
                        cancellationToken).ToDictionary(f => f.Id));

                // Groups are migrated in key order: Active, Away, SessionLocked, PowerOff. They
                // share the sequence and counter j.
                foreach (var group in
                    groupKeys.Select(key => groupsById.Values.First(g => g.KeyHash == key)))
                {
                    MigrateSingleGroupChanges(
                        schemaName,
                        changelogSchema,
                        group.Id,
                        changeLogBaseFolders,
                        groupIdMap,
                        namesById,
                        groupsById,
                        sourceFoldersById,
                        changes,
                        idsByName,
                        ref randomSequence,
                        ref j);
                }

                return changes.ToArray();
            }

            return new Change[0];
        }
    }

    /// <summary>
    /// randomSequence and i are copies here. Changes made by the ref calls below carry from folder
    /// to folder inside this call but are not seen by the caller.
    /// </summary>
    private Change[] GetFolderChanges(
        string path,
        int timelineId,
        Dictionary<int, int> changeLogBaseFolders,
        RandomSequence randomSequence,
        int i,
        CancellationToken cancellationToken)
    {
        using (ApplicationLog.BeginOperation("Source DOCUMENT LOG", null))
        {
            var folderByKey = sourceDatabaseReader.ReadFolders(timelineId, cancellationToken)
                .ToArray();

            // Keeps only the distinct folder ids that are not yet keys of changeLogBaseFolders.
            var foldersByKeyDistinct =
                folderByKey.Select(f => f.Id).Distinct().Where(id => !changeLogBaseFolders.ContainsKey(id)).ToArray();

            // If every folder is already a change log base folder, nothing is migrated.
            if (!foldersByKeyDistinct.Any())
                return new Change[0];

            var changes = new List<Change>();

            // Every folder read is visited, including ones that are already base folders. The
            // lookup passed along holds only the folders that are not base folders, and it is
            // rebuilt on each pass.
            foreach (var folder in folderByKey)
            {
                MigrateFolderChanges(
                    path,
                    folder.Id,
                    changeLogBaseFolders,
                    folderByKey.Where(f => foldersByKeyDistinct.Contains(f.Id)).ToDictionary(f => f.Id),
                    changes,
                    ref randomSequence,
                    ref i);
            }

            return changes.ToArray();
        }
    }

#endregion
}
