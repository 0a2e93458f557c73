namespace DorraVex.Core.DI
{
	using System;
	using Microsoft.Extensions.DependencyInjection;

	#region Class: ScopedServiceProvider

	/// <summary>
	/// Service provider of one user connection: a scope of <see cref="CoreApiContainer"/>, or the provider given
	/// by the host.
	/// </summary>
	public class ScopedServiceProvider : IServiceProvider, IDisposable
	{

		#region Fields: Private

		private readonly IServiceProvider _serviceProvider;
		private IServiceScope _scope;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates a provider over a new scope of <see cref="CoreApiContainer"/>.
		/// </summary>
		public ScopedServiceProvider() {
			_scope = CoreApiContainer.CreateScope();
			_serviceProvider = _scope.ServiceProvider;
		}

		/// <summary>
		/// Creates a provider over the provider given; the given provider is not disposed with this one.
		/// </summary>
		/// <param name="serviceProvider">Service provider.</param>
		public ScopedServiceProvider(IServiceProvider serviceProvider) {
			_serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public object GetService(Type serviceType) {
			return _serviceProvider.GetService(serviceType);
		}

		/// <summary>
		/// Disposes the scope that this provider created.
		/// </summary>
		public void Dispose() {
			_scope?.Dispose();
			_scope = null;
		}

		#endregion

	}

	#endregion

}
