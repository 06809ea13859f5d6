/*
 * Runs the startup services once for a manual command and turns the outcome into a process exit
 * code. RunAsync checks the parsed command type, marks the registry as started manually, starts
 * the services through the controller, and then stops them in a finally block.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using CyveTor.Client.Win.Migrator.Infrastructure;

namespace CyveTor.Client.Win.Migrator
{
	public class ApplicationController
	{
		private readonly StartupServiceController startupServiceController;
		private readonly CommandLineParserResult commandLineParserResult;
		private readonly IStartupServiceRegistry startupServiceRegistry;

		public ApplicationController(
			StartupServiceController startupServiceController,
			CommandLineParserResult commandLineParserResult,
			IStartupServiceRegistry startupServiceRegistry)
		{
			this.startupServiceController = startupServiceController;
			this.commandLineParserResult = commandLineParserResult;
			this.startupServiceRegistry = startupServiceRegistry;
		}

		public async Task<int> RunAsync(CancellationToken cancellationToken)
		{
			// Any other command type returns 1 before a service is started, so no stop is
			// attempted.
			if (commandLineParserResult.Type == CommandType.Manual)
				startupServiceRegistry.StartManually();
			else
			{
				Log.Info("Fallback to auto");
				return 1;
			}

			try
			{
				var startResult = await startupServiceController
					.StartServicesAsync(cancellationToken)
					.ConfigureAwait(false);

				// Only FinishedSuccessfully maps to exit code 0; every other start result gives 1.
				return startResult == StartupServiceStartResult.FinishedSuccessfully ? 0 : 1;
			}
			finally
			{
				// Catching here keeps a stop failure from replacing the start result or an
				// exception thrown by the start.
				try
				{
					await startupServiceController
						.StopServicesAsync(cancellationToken)
						.ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					Log.Error(ex);
				}
			}
		}
	}
}
