/*
 * Combines several weighted progress sources into one overall percentage for the migrator console.
 * Each GetReporter call registers a share, and the callback it returns updates that share and then
 * re-sums all shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public class ProgressReport
    {
        internal class SubProgress
        {
            public double Fraction { get; set; }
        }

        private int _progress;
        private readonly List<SubProgress> _reportProgressValues = new List<SubProgress>();

        public Action<long> GetReporter(long totalValue, double totalPct)
        {
            var progress = new SubProgress();
            _reportProgressValues.Add(progress);
            return value =>
            {
                // Clamps value into 0..totalValue, then scales it to this share; with totalValue
                // 200, totalPct 40 and value 50, the fraction is 50 * 40 / 200 = 10.
                progress.Fraction = Math.Max(Math.Min(value, totalValue), 0) * totalPct / totalValue;
                ReportProgress(Convert.ToInt32(_reportProgressValues.Sum(x => x.Fraction)));
            };
        }

        public void ReportCompleted()
        {
            ReportProgress(100);
        }

        private void ReportProgress(int progress)
        {
            // Writes only when the whole percentage changes, so repeated equal reports stay
            // silent.
            if (_progress != progress)
            {
                _progress = progress;

                MigratorConsoleWriter.Write(new ConsoleEntry.Progress(progress));
            }
        }
    }
}
