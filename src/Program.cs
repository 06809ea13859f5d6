/*
 * Entry point that runs RunAsync with a cancellation token, blocks on its result and exits the
 * process with that code. Ctrl+C cancels the token instead of killing the process, and assembly
 * lookups for one fixed name get the running assembly.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

partial class Program
{
    private static readonly Stopwatch stopwatch = Stopwatch.StartNew();

    private static int Main(string[] args)
    {
        var exitCode = 0;
        var programState = new CancelHandler();

        programState.TokenSource = new CancellationTokenSource();

        AppDomain.CurrentDomain.AssemblyResolve += HandleAssemblyResolve;

        // Setup Ctrl+C to break the program
        Console.CancelKeyPress += programState.OnCancelKeyPress;

        // .Result blocks Main until RunAsync finishes, and its int becomes the exit code.
        exitCode = RunAsync(args, programState.TokenSource.Token).Result;

        // Ends at once: under Mono the runtime's shutdown can wait on an idle thread-pool worker.
        Environment.Exit(exitCode);
        return exitCode;
    }

    private static Assembly HandleAssemblyResolve(object sender, ResolveEventArgs args)
    {
        try
        {
            if (args.Name.Contains("ManicTime.Client.Win.Migrator"))
            {
                return Assembly.GetExecutingAssembly();
            }

            // Null means this handler cannot supply the assembly, so resolution continues or fails
            // as usual.
            return null;
        }
        catch (Exception ex)
        {
            var requestingAssembly = args.RequestingAssembly;
            Console.WriteLine(string.Format("ERROR => {0} BY => {1}: {2}", args.Name, requestingAssembly != null ? requestingAssembly.FullName : null, ex));
        }

        return null;
    }

    private sealed class CancelHandler
    {
        public CancellationTokenSource TokenSource;

        public void OnCancelKeyPress(object sender, ConsoleCancelEventArgs eventArgs)
        {
            // Setting Cancel keeps the process alive so RunAsync can see the cancelled token and
            // wind down.
            eventArgs.Cancel = true;
            TokenSource.Cancel();
        }
    }
}
