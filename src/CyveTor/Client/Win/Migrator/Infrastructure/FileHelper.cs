/*
 * Copies a file through a stream loop that reports the running byte total after each chunk.
 * CopyAsync opens the source, then the destination, checking for cancellation before each step. It
 * then hands both streams to the CopyToAsync extension, which reads in 81920-byte chunks until the
 * source is exhausted.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client.Win.Migrator.Infrastructure
{
    public static class FileHelper
    {
        public static async Task CopyAsync(string sourceFileName, string destinationFileName, bool overwrite, Action<long> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // FileShare.ReadWrite lets the source open even while another handle is writing to it.
            using (Stream source = File.Open(sourceFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // With overwrite false, CreateNew throws if the destination already exists. Create
                // truncates an existing file instead.
                using (Stream dest = File.Open(destinationFileName, overwrite ? FileMode.Create : FileMode.CreateNew))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await source.CopyToAsync(dest, progress, cancellationToken);
                }
            }
        }

        public static async Task CopyToAsync(this Stream source, Stream destination, Action<long> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var buffer = new byte[81920];
            int bytesRead;
            long totalBytesRead = 0;
            // A read of zero bytes means end of stream. Progress is cumulative, so a 200000-byte
            // copy reports 81920, 163840 and then 200000.
            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                totalBytesRead += bytesRead;
                // Progress reporting is optional, and a null callback is simply skipped.
                if (progress != default(Action<long>))
                    progress(totalBytesRead);
            }
        }
    }
}
