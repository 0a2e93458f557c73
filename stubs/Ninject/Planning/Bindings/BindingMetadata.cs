// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Planning.Bindings
{
	/// <summary>
	/// The metadata of a binding.
	/// </summary>
	public class BindingMetadata : IBindingMetadata
	{

		#region Properties: Public

		/// <inheritdoc />
		public string Name { get; set; }

		#endregion

	}
}
