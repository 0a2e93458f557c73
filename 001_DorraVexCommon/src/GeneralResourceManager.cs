/*
 * Resource manager that looks up ".resx" files for each culture in a list of directories, caches
 * one ResourceSet per culture name, and falls back through parent cultures when a lookup misses.
 * ReadResourceSet is the single loader. InternalGetResourceSet and GetObject both walk Parent
 * until the invariant culture, whose Name is empty. ReleaseAllResources empties the cache, so the
 * next lookup reads the files again.
 */
namespace DorraVex.Common
{
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Resources;

	/// <summary>
	/// Resource manager that reads the resource files "BaseName.culture.resx" (and "BaseName.resx" for the
	/// invariant culture) from the resource directories.
	/// </summary>
	public class GeneralResourceManager : ResourceManager, IResourceManager
	{

		#region Constants: Private

		private const string ResourceFileExtension = ".resx";

		#endregion

		#region Fields: Private

		private readonly string _baseName;
		private readonly IEnumerable<string> _directories;
		/// <summary>
		/// Keyed by culture name; it also holds null for a culture with no file, so that culture is
		/// not searched on disk again until ReleaseAllResources.
		/// </summary>
		private readonly ConcurrentDictionary<string, ResourceSet> _resourceSets =
			new ConcurrentDictionary<string, ResourceSet>();

		#endregion

		#region Constructors: Public

		public GeneralResourceManager(string baseName, IEnumerable<string> directories) {
			_baseName = baseName;
			_directories = directories;
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public override string BaseName => _baseName;

		#endregion

		#region Methods: Private

		/// <summary>
		/// For BaseName "Strings", culture "de-DE" gives "Strings.de-DE.resx" and the invariant
		/// culture gives "Strings.resx". The first directory that has the file wins, empty entries
		/// are skipped, and null means no directory has it.
		/// </summary>
		private string FindResourceFile(CultureInfo culture) {
			string fileName = string.IsNullOrEmpty(culture.Name)
				? BaseName + ResourceFileExtension
				: BaseName + "." + culture.Name + ResourceFileExtension;
			foreach (string directory in _directories) {
				if (string.IsNullOrEmpty(directory)) {
					continue;
				}
				string filePath = Path.Combine(directory, fileName);
				if (File.Exists(filePath)) {
					return filePath;
				}
			}
			return null;
		}

		private ResourceSet ReadResourceSet(CultureInfo culture) {
			return _resourceSets.GetOrAdd(culture.Name, cultureName => {
				string filePath = FindResourceFile(culture);
				return filePath == null ? null : new ResourceSet(new ResourceFileReader(filePath));
			});
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists,
				bool tryParents) {
			CultureInfo currentCulture = culture ?? CultureInfo.InvariantCulture;
			while (true) {
				ResourceSet resourceSet = createIfNotExists
					? ReadResourceSet(currentCulture)
					: (_resourceSets.TryGetValue(currentCulture.Name, out ResourceSet loadedSet) ? loadedSet : null);
				// Stops at the invariant culture, because its Parent is itself; for example
				// "de-DE" goes to "de", then to invariant.
				if (resourceSet != null || !tryParents || string.IsNullOrEmpty(currentCulture.Name)) {
					return resourceSet;
				}
				currentCulture = currentCulture.Parent;
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override ResourceSet GetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents) {
			return InternalGetResourceSet(culture, createIfNotExists, tryParents);
		}

		/// <inheritdoc />
		public override object GetObject(string name, CultureInfo culture) {
			// Defaults to CurrentUICulture, not InvariantCulture, and always loads missing sets
			// from disk.
			CultureInfo currentCulture = culture ?? CultureInfo.CurrentUICulture;
			while (true) {
				object value = ReadResourceSet(currentCulture)?.GetObject(name);
				if (value != null || string.IsNullOrEmpty(currentCulture.Name)) {
					return value;
				}
				currentCulture = currentCulture.Parent;
			}
		}

		/// <inheritdoc />
		public override string GetString(string name, CultureInfo culture) {
			// A resource whose value is not a string yields null.
			return GetObject(name, culture) as string;
		}

		/// <inheritdoc />
		public override void ReleaseAllResources() {
			_resourceSets.Clear();
		}

		#endregion

	}
}
