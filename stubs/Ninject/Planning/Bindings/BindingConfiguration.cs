// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Planning.Bindings
{
	using System;
	using Ninject.Activation;

	/// <summary>
	/// How a binding provides its instances.
	/// </summary>
	public class BindingConfiguration : IBindingConfiguration
	{

		#region Properties: Public

		/// <inheritdoc />
		public IBindingMetadata Metadata { get; } = new BindingMetadata();

		/// <inheritdoc />
		public Type ImplementationType { get; set; }

		/// <inheritdoc />
		public Func<IContext, object> ProviderCallback { get; set; }

		#endregion

	}
}
