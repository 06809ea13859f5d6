/*
 * Gives access to settings held in memory as a DynamicSettings. Value wraps what the source holds
 * at that moment in a read-only Snapshot. BeginUpdateAsync returns an Updater that builds a
 * working copy through AddOrUpdate and publishes it to the source only when SaveAsync is called.
 * The key constants name the entries that the snapshot's typed properties and other callers read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.AppSettings
{
    public static class GlobalAppSettingKey
    {
        public const string InitializationSource = "InitializationSource";
        public const string InitializationSourcePassword = "InitializationSourcePassword";
        public const string ConnectionString = "ConnectionString";
        public const string SourceDatabaseDirectory = "SourceDatabaseDirectory";
        public const string TargetDatabaseDirectory = "TargetDatabaseDirectory";
    }

    public interface IDynamicSettingsSourceUpdater
    {
        Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken);
    }

    public class MemorySettingsSource
    {
        public MemorySettingsSource(DynamicSettings settings)
        {
            Settings = settings;
        }

        public DynamicSettings Settings { get; set; }
    }

    public sealed class StorageSettings
    {
        public StorageSettings(string targetDatabaseDirectory)
        {
            TargetDatabaseDirectory = targetDatabaseDirectory;
        }

        public string TargetDatabaseDirectory { get; }
    }

    public interface IGlobalAppSettingsSnapshot
    {
        object Get(string key);

        T Get<T>(string key);

        string SourceDatabaseDirectory { get; }

        StorageSettings StorageSettings { get; }
    }

    public interface IGlobalAppSettingsUpdater : IDisposable
    {
        void Set(string key, object value);

        Task SaveAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// The application's settings over a settings source; Value is a snapshot of what the source holds now.
    /// </summary>
    public class GlobalAppSettings
    {
        private readonly MemorySettingsSource source;

        public GlobalAppSettings(MemorySettingsSource source)
        {
            this.source = source;
        }

        /// <summary>
        /// Each access builds a new Snapshot around the DynamicSettings the source holds now; the
        /// snapshot keeps that reference and does not follow a later reassignment of
        /// source.Settings.
        /// </summary>
        public IGlobalAppSettingsSnapshot Value => new Snapshot(source.Settings);

        public Task<IGlobalAppSettingsUpdater> BeginUpdateAsync(CancellationToken cancellationToken)
        {
            // Completes at once; the updater starts from the source's current settings.
            return Task.FromResult<IGlobalAppSettingsUpdater>(new Updater(source));
        }

        private sealed class Snapshot : IGlobalAppSettingsSnapshot
        {
            private readonly DynamicSettings settings;

            public Snapshot(DynamicSettings settings)
            {
                this.settings = settings;
            }

            public object Get(string key) => settings.Get(key);

            /// <summary>
            /// A value that is null or not a T yields default(T), which is null for strings and 0
            /// for int.
            /// </summary>
            public T Get<T>(string key) => settings.Get(key) is T value ? value : default;

            public string SourceDatabaseDirectory => Get<string>(GlobalAppSettingKey.SourceDatabaseDirectory);

            /// <summary>
            /// Builds a new StorageSettings on each read; its directory is null when the key holds
            /// no string.
            /// </summary>
            public StorageSettings StorageSettings => new StorageSettings(Get<string>(GlobalAppSettingKey.TargetDatabaseDirectory));
        }

        /// <summary>
        /// Collects changes; SaveAsync stores them in the source and hands them to its updater, if it has one.
        /// </summary>
        private sealed class Updater : IGlobalAppSettingsUpdater
        {
            private readonly MemorySettingsSource source;
            /// <summary>
            /// The working copy, replaced by each Set and seen by readers only after SaveAsync.
            /// </summary>
            private DynamicSettings settings;

            public Updater(MemorySettingsSource source)
            {
                this.source = source;
                settings = source.Settings;
            }

            /// <summary>
            /// The result of AddOrUpdate replaces the working copy, so successive Set calls build
            /// on one another.
            /// </summary>
            public void Set(string key, object value) => settings = settings.AddOrUpdate(key, value);

            public async Task SaveAsync(CancellationToken cancellationToken)
            {
                // The source is updated before the updater is awaited, so readers see the new
                // settings even if UpdateAsync fails.
                source.Settings = settings;
                // MemorySettingsSource itself does not implement the interface, so this branch
                // runs only for a derived type that does.
                if (source is IDynamicSettingsSourceUpdater updater)
                    await updater.UpdateAsync(settings, cancellationToken).ConfigureAwait(false);
            }

            /// <summary>
            /// Disposing without SaveAsync drops the Set calls, because nothing else publishes the
            /// working copy.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
