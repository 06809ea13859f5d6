/*
 * Collects assemblies and object instances, then builds one Autofac container from them and wraps
 * it in a service locator. All WithAssembly and WithInstance calls must come before Configure,
 * which may run only once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Ioc;
using Shared.Storage.Sqlite;

namespace CyveTor.Client.Win.Migrator.Infrastructure
{
	public class ApplicationConfigurator
	{
		private readonly List<Assembly> assemblies = new List<Assembly>();
		/// <summary>
		/// Keyed by the instance, so repeated WithInstance calls for one object add service types
		/// to a single registration.
		/// </summary>
		private readonly Dictionary<object, List<Type>> instanceRegistrations = new Dictionary<object, List<Type>>();
		private bool isConfigured;

		public ApplicationConfigurator WithAssembly(Assembly assembly)
		{
			// Adding an assembly twice would register each of its types twice, so a repeat is
			// rejected.
			if (assemblies.Contains(assembly))
				throw new ArgumentException(string.Format("Your assembly {0} has references to different assemblies. This will result in duplicate type registration.", assembly));

			assemblies.Add(assembly);

			return this;
		}

		public ApplicationConfigurator WithInstance(object instance)
			=> WithInstance(instance, instance.GetType());

		public ApplicationConfigurator WithInstance<TService>(object instance)
			=> WithInstance(instance, typeof(TService));

		public ApplicationConfigurator WithInstance(object instance, params Type[] serviceTypes)
		{
			if (instance == null)
				throw new ArgumentException("Failed to register instance of component with autofac. instance is null");

			if (!instanceRegistrations.TryGetValue(instance, out var serviceTypesList))
			{
				serviceTypesList = new List<Type>();
				instanceRegistrations.Add(instance, serviceTypesList);
			}

			serviceTypesList.AddRange(serviceTypes);

			return this;
		}

		public IServiceLocator Configure()
		{
			if (isConfigured)
				throw new ArgumentException("Configure can only be called once.");

			IContainer container = null;
			// Set before building, so even a failed build blocks a second Configure.
			isConfigured = true;

			var builder = new ContainerBuilder();

			// Build container
			RegisterDefaultAssemblies(builder);
			builder.RegisterType<SqliteDatabaseProvider>().AsSelf().As<ISqliteDatabaseProvider>();

			// Register container
			{
				// The lambda reads the variable at resolve time, after Build has assigned it, so
				// resolving IContainer returns this container.
				builder.Register(_ => container).As<IContainer>();
			}

			// Register instances
			instanceRegistrations.Each(x => builder
				.RegisterInstance(x.Key)
				.As(x.Value.ToArray()));

			container = builder.Build(ContainerBuildOptions.None);

			return new ServiceLocator(container);
		}

		private void RegisterDefaultAssemblies(ContainerBuilder builder)
		{
			// Registers every type from each assembly as itself, then loads the modules the
			// assemblies declare.
			foreach (var a in assemblies)
				builder.RegisterAssemblyTypes(a);
			builder.RegisterAssemblyModules(assemblies.ToArray());
		}
	}
}
