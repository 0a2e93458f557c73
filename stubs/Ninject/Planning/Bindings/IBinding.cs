// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Planning.Bindings
{
	using System;

	/// <summary>
	/// A binding of a service.
	/// </summary>
	public interface IBinding
	{

		#region Properties: Public

		/// <summary>
		/// The bound service.
		/// </summary>
		Type Service { get; }

		/// <summary>
		/// The configuration of the binding.
		/// </summary>
		IBindingConfiguration BindingConfiguration { get; }

		/// <summary>
		/// The metadata of the binding.
		/// </summary>
		IBindingMetadata Metadata { get; }

		#endregion

	}
}
