// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Planning.Bindings
{
	using System;

	/// <summary>
	/// A binding of a service.
	/// </summary>
	public class Binding : IBinding
	{

		#region Constructors: Public

		public Binding(Type service) : this(service, new BindingConfiguration()) {
		}

		public Binding(Type service, IBindingConfiguration configuration) {
			Service = service;
			BindingConfiguration = configuration;
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public Type Service { get; }

		/// <inheritdoc />
		public IBindingConfiguration BindingConfiguration { get; }

		/// <inheritdoc />
		public IBindingMetadata Metadata => BindingConfiguration.Metadata;

		#endregion

	}
}
