using System;
using System.Diagnostics;
using System.IO;
using Oblatix.ManicTime.Shared;

/// <summary>
/// Writes log lines to Migrator.log in the logs folder, or to Trace when none is configured.
/// </summary>
internal static class Log
{
    private static readonly object writeLock = new object();
    private static string logFile;

    public static void Configure(string logsDirectory)
    {
        logFile = null;
        if (logsDirectory == null)
            return;

        Directory.CreateDirectory(logsDirectory);
        logFile = Path.Combine(logsDirectory, "Migrator.log");
    }

    /// <summary>
    /// Logs the message and returns a timed scope that ends when disposed.
    /// </summary>
    public static IDisposable Info(string message)
    {
        Write("INFO", message);
        return OperationTimer.Start(message, null);
    }

    public static void Warning(string message) => Write("WARN", message);

    public static void Error(Exception exception) => Write("ERROR", exception.ToString());

    private static void Write(string level, string message)
    {
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}";
        lock (writeLock)
        {
            if (logFile == null)
                Trace.WriteLine(line);
            else
                File.AppendAllText(logFile, line + Environment.NewLine);
        }
    }
}

internal static class ScopeFactory
{
    public static IDisposable Create(string name, object context) => OperationTimer.Start(name, context);

    public static IDisposable Start(string name, object context) => Create(name, context);

    public static IDisposable BeginScope(string name, object context) => Create(name, context);
}
