// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Planning.Bindings
{
	/// <summary>
	/// The metadata of a binding.
	/// </summary>
	public interface IBindingMetadata
	{

		#region Properties: Public

		/// <summary>
		/// The binding name, or null.
		/// </summary>
		string Name { get; set; }

		#endregion

	}
}
