/*
 * Measures the time from Start to disposal of the returned scope, and prints the milliseconds in
 * dark gray when the shared IsEnabled flag is set.
 */
using System;
using System.Diagnostics;

namespace Oblatix.ManicTime.Shared
{
    /// <summary>
    /// Times an operation; when enabled (--profiler) its duration is printed as the scope ends.
    /// </summary>
    public static class OperationTimer
    {
        public static bool IsEnabled { get; set; }

        public static IDisposable Start(string name, object context)
        {
            return new Scope(name, Stopwatch.StartNew());
        }

        private sealed class Scope : IDisposable
        {
            private readonly string name;
            private readonly Stopwatch stopwatch;

            public Scope(string name, Stopwatch stopwatch)
            {
                this.name = name;
                this.stopwatch = stopwatch;
            }

            public void Dispose()
            {
                stopwatch.Stop();
                // IsEnabled is read when the scope is disposed, not when it starts, so changing it
                // while a scope is open decides whether that scope is printed.
                if (IsEnabled)
                    ConsoleWriter.WriteLine($"{name}: {stopwatch.ElapsedMilliseconds} ms", ConsoleColor.DarkGray);
            }
        }
    }
}
