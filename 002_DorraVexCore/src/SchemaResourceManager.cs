namespace DorraVex.Core
{
	using System;
	using System.Collections;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Resources;
	using DorraVex.Common;
	using DorraVex.Common.Culture;
	using DorraVex.Core.ResourceProviders;

	#region Class: SchemaResourceManager

	/// <summary>
	/// Resource manager of a schema: holds the resources of each culture read from the database for the
	/// schema's hierarchy, or added from resource packages.
	/// </summary>
	public class SchemaResourceManager : ResourceManager, IResourceManager
	{

		#region Class: DictionaryResourceReader

		/// <summary>
		/// Reader over the values of one culture, from which a <see cref="ResourceSet"/> is built.
		/// </summary>
		private class DictionaryResourceReader : IResourceReader
		{
			private readonly IDictionary<string, object> _values;

			public DictionaryResourceReader(IDictionary<string, object> values) {
				_values = values;
			}

			public IDictionaryEnumerator GetEnumerator() {
				return new Hashtable(new Dictionary<string, object>(_values)).GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator() {
				return GetEnumerator();
			}

			public void Close() {
			}

			public void Dispose() {
			}
		}

		#endregion

		#region Fields: Private

		private readonly string _baseName;
		private readonly IHierarchySchemaResourceReader _resourceReader;
		private readonly IAppCultureProvider _cultureProvider;
		private readonly object _lock = new object();
		private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, object>> _values =
			new ConcurrentDictionary<string, ConcurrentDictionary<string, object>>();
		private readonly ConcurrentDictionary<string, ResourceSet> _resourceSets =
			new ConcurrentDictionary<string, ResourceSet>();
		private bool _isInitialized;

		#endregion

		#region Constructors: Internal

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaResourceManager"/> class.
		/// </summary>
		/// <param name="baseName">Name of the resources, the schema name or resource manager name.</param>
		/// <param name="resourceReader">Reader of the schema resources from the database.</param>
		/// <param name="cultureProvider">Provider of the cultures, to find a culture by its identifier.</param>
		internal SchemaResourceManager(string baseName, IHierarchySchemaResourceReader resourceReader,
				IAppCultureProvider cultureProvider) {
			_baseName = baseName;
			_resourceReader = resourceReader;
			_cultureProvider = cultureProvider;
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public override string BaseName => _baseName;

		#endregion

		#region Methods: Private

		private ConcurrentDictionary<string, object> GetCultureValues(string cultureName) {
			return _values.GetOrAdd(cultureName ?? string.Empty, name => new ConcurrentDictionary<string, object>());
		}

		private void Clear() {
			_values.Clear();
			_resourceSets.Clear();
			_isInitialized = false;
		}

		/// <summary>
		/// Rows come with the package of the highest priority first, so the first value of each key and
		/// culture is kept.
		/// </summary>
		private void AddResourceData(ResourceData resourceData, IDictionary<Guid, CultureInfo> cultures) {
			if (!cultures.TryGetValue(resourceData.CultureId, out CultureInfo culture)) {
				return;
			}
			object value = resourceData.ResourceType == LocalizableResourceType.String
				? (object)resourceData.Value
				: DorraVexImage.FromStream(resourceData.ImageData,
					resourceData.ResourceType == LocalizableResourceType.SvgImage ? ".svg" : null);
			GetCultureValues(culture.Name).TryAdd(resourceData.ResourceName, value);
		}

		private IDictionary<Guid, CultureInfo> GetCultures() {
			return _cultureProvider.GetAllCultures()
				.GroupBy(culture => culture.Id)
				.ToDictionary(group => group.Key, group => group.First().CultureInfo);
		}

		private void ReadResources(Action<Action<ResourceData>> read) {
			IDictionary<Guid, CultureInfo> cultures = GetCultures();
			read(resourceData => AddResourceData(resourceData, cultures));
			_resourceSets.Clear();
			_isInitialized = true;
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists,
				bool tryParents) {
			CultureInfo currentCulture = culture ?? CultureInfo.InvariantCulture;
			while (true) {
				ResourceSet resourceSet = null;
				if (_values.TryGetValue(currentCulture.Name, out ConcurrentDictionary<string, object> values)) {
					resourceSet = _resourceSets.GetOrAdd(currentCulture.Name,
						name => new ResourceSet(new DictionaryResourceReader(values)));
				}
				if (resourceSet != null || !tryParents || string.IsNullOrEmpty(currentCulture.Name)) {
					return resourceSet;
				}
				currentCulture = currentCulture.Parent;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Reads the resources of the schema hierarchy from the database, unless they were read already.
		/// </summary>
		/// <param name="schemaName">Schema name.</param>
		public void InitializeResourceSets(string schemaName) {
			lock (_lock) {
				if (_isInitialized) {
					return;
				}
				ReadResources(action => _resourceReader.ReadHierarchycalResources(
					new ResourceFilters { SchemaName = schemaName }, action));
			}
		}

		/// <summary>
		/// Drops the resources that were read and reads those of the schema hierarchy again.
		/// </summary>
		/// <param name="schemaName">Schema name.</param>
		public void ReInitializeResourceSets(string schemaName) {
			lock (_lock) {
				Clear();
				InitializeResourceSets(schemaName);
			}
		}

		/// <summary>
		/// Drops the resources that were read and reads those of the given schemas, from their packages
		/// and from the given package.
		/// </summary>
		/// <param name="schemaIds">Identifiers of the schemas of the hierarchy.</param>
		/// <param name="sysPackageId">Package whose resources are read too; empty for none.</param>
		public void ReInitializeDesignResourceSets(IEnumerable<Guid> schemaIds, Guid sysPackageId) {
			lock (_lock) {
				Clear();
				ReadResources(action => _resourceReader.ReadPlainResources(schemaIds, sysPackageId, action));
			}
		}

		/// <summary>
		/// Adds the values of the resource package to its culture, replacing values of the same names.
		/// </summary>
		/// <param name="package">Resource package.</param>
		public void AddResource(ResourcePackage package) {
			ValidateUtilities.CheckArgumentNull(package, nameof(package));
			lock (_lock) {
				ConcurrentDictionary<string, object> values = GetCultureValues(package.CultureName);
				foreach (ResourceItem item in package.GetValueItems()) {
					values[item.Name] = item.ActualItemType == ResourceItemType.Image
						? (object)item.ImageValue
						: item.StringValue;
				}
				_resourceSets.TryRemove(package.CultureName, out ResourceSet _);
				_isInitialized = true;
			}
		}

		/// <inheritdoc />
		public override ResourceSet GetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents) {
			return InternalGetResourceSet(culture, createIfNotExists, tryParents);
		}

		/// <inheritdoc />
		public override object GetObject(string name, CultureInfo culture) {
			CultureInfo currentCulture = culture ?? CultureInfo.CurrentUICulture;
			while (true) {
				if (_values.TryGetValue(currentCulture.Name, out ConcurrentDictionary<string, object> values) &&
						values.TryGetValue(name, out object value) && value != null) {
					return value;
				}
				if (string.IsNullOrEmpty(currentCulture.Name)) {
					return null;
				}
				currentCulture = currentCulture.Parent;
			}
		}

		/// <inheritdoc />
		public override string GetString(string name, CultureInfo culture) {
			return GetObject(name, culture) as string;
		}

		/// <summary>
		/// Drops the resources that were read, so that they are read again.
		/// </summary>
		public override void ReleaseAllResources() {
			lock (_lock) {
				Clear();
			}
		}

		#endregion

	}

	#endregion

}
