namespace DorraVex.Common
{
	using System.Globalization;
	using System.Resources;

	/// <summary>
	/// Resources of one name for each culture, as in <see cref="ResourceManager"/>.
	/// </summary>
	public interface IResourceManager
	{

		#region Properties: Public

		/// <summary>
		/// Name of the resources.
		/// </summary>
		string BaseName { get; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the resource set of the culture, or null when it has none.
		/// </summary>
		ResourceSet GetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents);

		/// <summary>
		/// Returns the string resource of the culture or of its parents, or null.
		/// </summary>
		string GetString(string name, CultureInfo culture);

		/// <summary>
		/// Returns the resource of the culture or of its parents, or null.
		/// </summary>
		object GetObject(string name, CultureInfo culture);

		/// <summary>
		/// Drops the resource sets that were read, so that they are read again.
		/// </summary>
		void ReleaseAllResources();

		#endregion

	}
}
