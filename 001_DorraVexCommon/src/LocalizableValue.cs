namespace DorraVex.Common
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using Newtonsoft.Json;

	#region Class: LocalizableValue

	/// <summary>
	/// Base class of a value that has its own value for each culture and can read the values from a resource.
	/// </summary>
	[Serializable]
	public abstract class LocalizableValue : ICloneable
	{

		#region Fields: Private

		[NonSerialized]
		private IResourceStorage _resourceStorage;

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalizableValue"/> class.
		/// </summary>
		protected LocalizableValue() {
		}

		/// <summary>
		/// Initializes a new instance bound to the given resource.
		/// </summary>
		protected LocalizableValue(IResourceStorage resourceStorage, string resourceManagerName,
				string resourceItemName) {
			SetResourceInfo(resourceStorage, resourceManagerName, resourceItemName, false);
		}

		/// <summary>
		/// Initializes a new instance with the resource of the source.
		/// </summary>
		protected LocalizableValue(LocalizableValue source) {
			if (source != null) {
				_resourceStorage = source._resourceStorage;
				ResourceManagerName = source.ResourceManagerName;
				ResourceItemName = source.ResourceItemName;
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Name of the resource manager that holds the value.
		/// </summary>
		public string ResourceManagerName { get; private set; }

		/// <summary>
		/// Name of the resource item that holds the value.
		/// </summary>
		public string ResourceItemName { get; private set; }

		/// <summary>
		/// Storage of the resources. The general resource storage when none is set.
		/// </summary>
		[JsonIgnore]
		public IResourceStorage ResourceStorage {
			get { return _resourceStorage; }
		}

		/// <summary>
		/// Whether the value is bound to a resource.
		/// </summary>
		public bool HasResourceInfo {
			get { return !string.IsNullOrEmpty(ResourceManagerName) && !string.IsNullOrEmpty(ResourceItemName); }
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Returns the resource manager that holds the value, or null when the value has no resource.
		/// </summary>
		protected IResourceManager GetResourceManager() {
			if (!HasResourceInfo) {
				return null;
			}
			return _resourceStorage != null
				? _resourceStorage.GetManager(ResourceManagerName)
				: GeneralResourceStorage.GetManager(ResourceManagerName);
		}


		/// <summary>
		/// Reads the value of the culture from the resource, unless the value is held already.
		/// </summary>
		protected abstract void LoadCultureValue(CultureInfo culture);

		/// <summary>
		/// Whether the value of the culture equals the value of the culture of the other localizable value.
		/// </summary>
		protected internal abstract bool CultureValueEquals(LocalizableValue other, CultureInfo culture);

		/// <summary>
		/// Sets the value of the culture to the value of the culture of the source.
		/// </summary>
		protected internal abstract void CopyCultureValue(LocalizableValue source, CultureInfo culture);

		#endregion

		#region Methods: Public

		/// <summary>
		/// Binds the value to the resource item of the resource manager.
		/// </summary>
		public void SetResourceInfo(string resourceManagerName, string resourceItemName) {
			SetResourceInfo(_resourceStorage, resourceManagerName, resourceItemName, false);
		}

		/// <summary>
		/// Binds the value to the resource item of the resource manager. With <paramref name="resetValue"/> the
		/// values held for the cultures are dropped, so they are read again from the new resource.
		/// </summary>
		public void SetResourceInfo(string resourceManagerName, string resourceItemName, bool resetValue) {
			SetResourceInfo(_resourceStorage, resourceManagerName, resourceItemName, resetValue);
		}

		/// <summary>
		/// Binds the value to the resource item of the resource manager of the storage.
		/// </summary>
		public void SetResourceInfo(IResourceStorage resourceStorage, string resourceManagerName,
				string resourceItemName) {
			SetResourceInfo(resourceStorage, resourceManagerName, resourceItemName, false);
		}

		/// <summary>
		/// Binds the value to the resource item of the resource manager of the storage. With
		/// <paramref name="resetValue"/> the values held for the cultures are dropped, so they are read again
		/// from the new resource.
		/// </summary>
		public void SetResourceInfo(IResourceStorage resourceStorage, string resourceManagerName,
				string resourceItemName, bool resetValue) {
			_resourceStorage = resourceStorage;
			ResourceManagerName = resourceManagerName;
			ResourceItemName = resourceItemName;
			if (resetValue) {
				ClearCultureValues();
			}
		}

		/// <summary>
		/// Removes the values held for the cultures, so they are read again from the resource.
		/// </summary>
		public abstract void ClearCultureValues();

		/// <summary>
		/// Reads from the resource the values of all cultures of the general resource storage.
		/// </summary>
		public void LoadCultureValues() {
			LoadCultureValues(GeneralResourceStorage.Cultures);
		}

		/// <summary>
		/// Reads from the resource the values of the given cultures that are not held yet.
		/// </summary>
		public void LoadCultureValues(IEnumerable<CultureInfo> cultures) {
			if (cultures == null) {
				return;
			}
			foreach (CultureInfo culture in cultures) {
				LoadCultureValue(culture);
			}
		}

		/// <summary>
		/// Creates a copy of the value.
		/// </summary>
		public abstract object Clone();

		#endregion

	}

	#endregion

}
