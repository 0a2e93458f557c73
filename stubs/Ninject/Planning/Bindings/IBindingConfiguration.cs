// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Planning.Bindings
{
	using System;
	using Ninject.Activation;

	/// <summary>
	/// How a binding provides its instances.
	/// </summary>
	public interface IBindingConfiguration
	{

		#region Properties: Public

		/// <summary>
		/// The metadata of the binding.
		/// </summary>
		IBindingMetadata Metadata { get; }

		/// <summary>
		/// The type created for the service, or null for the service itself.
		/// </summary>
		Type ImplementationType { get; set; }

		/// <summary>
		/// The method that provides the instance, or null.
		/// </summary>
		Func<IContext, object> ProviderCallback { get; set; }

		#endregion

	}
}
