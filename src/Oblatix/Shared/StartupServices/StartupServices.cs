/*
 * Defines startup services and runs them in registration order through an Autofac lifetime scope.
 * The registry collects the service types and a manual-start flag. The controller resolves and
 * starts each type in turn and stops at the first result other than Continue. It remembers every
 * service it resolved, so StopServicesAsync can stop them in reverse order. StartServicesAsync has
 * to run first, or StopServicesAsync has nothing to stop.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Autofac;

namespace Oblatix.ManicTime.Shared.StartupServices
{
    public interface IStartupService
    {
        Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Continue lets the controller move on to the next service; any other value ends startup and
    /// is returned to the caller.
    /// </summary>
    public enum StartupServiceStartResult
    {
        Continue = 0,
        BreakApplicationCode0,
        FinishedSuccessfully
    }

    public interface IStartupServiceRegistry
    {
        IStartupServiceRegistry Add<T>() where T : IStartupService;

        void StartManually();

        IReadOnlyList<Type> ServiceTypes { get; }

        bool IsStartedManually { get; }
    }

    /// <summary>
    /// The services to start, in order; they start only once StartManually has been called.
    /// </summary>
    public class StartupServiceRegistry : IStartupServiceRegistry
    {
        private readonly List<Type> serviceTypes = new List<Type>();

        public IReadOnlyList<Type> ServiceTypes => serviceTypes;

        public bool IsStartedManually { get; private set; }

        public IStartupServiceRegistry Add<T>() where T : IStartupService
        {
            // Duplicates are kept, so a type added twice is resolved and started twice.
            serviceTypes.Add(typeof(T));
            return this;
        }

        public void StartManually()
        {
            IsStartedManually = true;
        }
    }

    /// <summary>
    /// Resolves each service just before starting it, so a service can use what an earlier one
    /// registered; stops the started ones in reverse order.
    /// </summary>
    public class StartupServiceController
    {
        private readonly IStartupServiceRegistry registry;
        private readonly ILifetimeScope scope;
        private readonly List<IStartupService> startedServices = new List<IStartupService>();

        public StartupServiceController(IStartupServiceRegistry registry, ILifetimeScope scope)
        {
            this.registry = registry;
            this.scope = scope;
        }

        public async Task<StartupServiceStartResult> StartServicesAsync(CancellationToken cancellationToken)
        {
            // Until StartManually is called, no service is resolved, and the result is Continue
            // rather than FinishedSuccessfully.
            if (!registry.IsStartedManually)
                return StartupServiceStartResult.Continue;

            foreach (var serviceType in registry.ServiceTypes)
            {
                var service = (IStartupService)scope.Resolve(serviceType);
                // The service is recorded before StartAsync runs, so one whose start throws or
                // returns a break result is still stopped later.
                startedServices.Add(service);

                var result = await service.StartAsync(cancellationToken).ConfigureAwait(false);
                if (result != StartupServiceStartResult.Continue)
                    return result;
            }

            // Reached only when every service returned Continue; an empty registry that was
            // started manually also ends here.
            return StartupServiceStartResult.FinishedSuccessfully;
        }

        public async Task StopServicesAsync(CancellationToken cancellationToken)
        {
            Exception error = null;
            // Later services are stopped first, reversing the start order.
            for (var i = startedServices.Count - 1; i >= 0; i--)
            {
                try
                {
                    await startedServices[i].StopAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Only the first failure is kept, and the loop goes on stopping the rest, so
                    // one failing service doesn't leave the others running.
                    error ??= ex;
                }
            }

            // The list is cleared before the rethrow, so a second call doesn't stop the same
            // services again.
            startedServices.Clear();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
