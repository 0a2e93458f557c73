namespace DorraVex.Core.DI
{
	using System;
	using System.Collections.Generic;
	using Microsoft.Extensions.DependencyInjection;

	#region Class: CoreApiContainer

	/// <summary>
	/// The application service container: resolves the services registered in <see cref="IServiceCollection"/>,
	/// or in the provider that the host gives.
	/// </summary>
	public static class CoreApiContainer
	{

		#region Fields: Private

		private static readonly object _lockObject = new object();
		private static readonly IServiceCollection _services = CreateDefaultServices();
		private static IServiceProvider _serviceProvider;
		private static IServiceProvider _hostServiceProvider;

		#endregion

		#region Properties: Internal

		/// <summary>
		/// The application connection, registered by <see cref="Core.AppConnection"/> on initialization.
		/// </summary>
		internal static AppConnection AppConnection { get; set; }

		#endregion

		#region Properties: Public

		/// <summary>
		/// The provider that services are resolved from: the host's one, else the one built from the registrations
		/// on first use.
		/// </summary>
		public static IServiceProvider ServiceProvider {
			get {
				IServiceProvider serviceProvider = _hostServiceProvider ?? _serviceProvider;
				if (serviceProvider != null) {
					return serviceProvider;
				}
				lock (_lockObject) {
					return _serviceProvider ?? (_serviceProvider = _services.BuildServiceProvider());
				}
			}
		}

		#endregion

		#region Methods: Private

		private static IServiceCollection CreateDefaultServices() {
			var services = new ServiceCollection();
			CoreApiContainerRegistrations.Register(services);
			return services;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Creates a scope of the container.
		/// </summary>
		internal static IServiceScope CreateScope() {
			return ServiceProvider.CreateScope();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Adds registrations; the provider is rebuilt on the next resolve, so singletons resolved before are made
		/// again.
		/// </summary>
		/// <param name="registration">Method that adds services to the collection.</param>
		public static void Register(Action<IServiceCollection> registration) {
			lock (_lockObject) {
				registration(_services);
				_serviceProvider = null;
			}
		}

		/// <summary>
		/// Sets the provider that the host built; services are then resolved from it, and null returns to the
		/// registrations.
		/// </summary>
		/// <param name="serviceProvider">Service provider.</param>
		public static void Initialize(IServiceProvider serviceProvider) {
			lock (_lockObject) {
				_hostServiceProvider = serviceProvider;
			}
		}

		/// <summary>
		/// Resolves the service <typeparamref name="T"/>; returns the default value when it is not registered.
		/// </summary>
		/// <typeparam name="T">Service type.</typeparam>
		public static T Resolve<T>() {
			object service = Resolve(typeof(T));
			return service == null ? default(T) : (T)service;
		}

		/// <summary>
		/// Resolves the service <paramref name="type"/>; returns null when it is not registered.
		/// </summary>
		/// <param name="type">Service type.</param>
		public static object Resolve(Type type) {
			return ServiceProvider.GetService(type);
		}

		/// <summary>
		/// Resolves all registered services <typeparamref name="T"/>.
		/// </summary>
		/// <typeparam name="T">Service type.</typeparam>
		public static IEnumerable<T> ResolveAll<T>() {
			return ServiceProvider.GetServices<T>();
		}

		#endregion

	}

	#endregion

}
