namespace DorraVex.Common
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Resources;

	#region Class: LocalizableValue<T>

	/// <summary>
	/// Value of type <typeparamref name="T"/> that has its own value for each culture. A value that is not set
	/// for a culture is read from the resource the value is bound to.
	/// </summary>
	[Serializable]
	public abstract class LocalizableValue<T> : LocalizableValue where T : class
	{

		#region Fields: Private

		private readonly Dictionary<CultureInfo, T> _cultureValues = new Dictionary<CultureInfo, T>();
		private readonly HashSet<CultureInfo> _loadedCultures = new HashSet<CultureInfo>();
		private readonly object _syncRoot = new object();

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalizableValue{T}"/> class.
		/// </summary>
		protected LocalizableValue() {
		}

		/// <summary>
		/// Initializes a new instance bound to the given resource.
		/// </summary>
		protected LocalizableValue(IResourceStorage resourceStorage, string resourceManagerName,
				string resourceItemName) : base(resourceStorage, resourceManagerName, resourceItemName) {
		}

		/// <summary>
		/// Initializes a new instance with the resource and the culture values of the source.
		/// </summary>
		protected LocalizableValue(LocalizableValue<T> source) : base(source) {
			if (source == null) {
				return;
			}
			lock (source._syncRoot) {
				foreach (KeyValuePair<CultureInfo, T> cultureValue in source._cultureValues) {
					_cultureValues[cultureValue.Key] = cultureValue.Value;
				}
				_loadedCultures.UnionWith(source._loadedCultures);
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Value in the current culture. Setting it sets the value of the current culture.
		/// </summary>
		public T Value {
			get { return GetCultureValueWithFallback(GeneralResourceStorage.CurrentCulture); }
			set { SetCultureValue(GeneralResourceStorage.CurrentCulture, value); }
		}

		/// <summary>
		/// Whether the value in the current culture is not empty.
		/// </summary>
		public bool HasValue {
			get { return !IsEmptyValue(GetCultureValueWithFallback(GeneralResourceStorage.CurrentCulture, false)); }
		}

		/// <summary>
		/// Values held for the cultures.
		/// </summary>
		public IEnumerable<KeyValuePair<CultureInfo, T>> CultureValues {
			get {
				lock (_syncRoot) {
					return _cultureValues.ToArray();
				}
			}
		}

		#endregion

		#region Methods: Private

		private bool TryGetHeldValue(CultureInfo culture, out T value) {
			lock (_syncRoot) {
				return _cultureValues.TryGetValue(culture, out value) && value != null;
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Reads the value from the resource set of the culture.
		/// </summary>
		protected abstract T ReadResourceValue(ResourceSet resourceSet, string resourceItemName);

		/// <summary>
		/// Value returned for a culture that has no value when a value is required.
		/// </summary>
		protected virtual T GetEmptyValue() {
			return null;
		}

		/// <summary>
		/// Whether the value is empty.
		/// </summary>
		protected virtual bool IsEmptyValue(T value) {
			return value == null;
		}

		/// <summary>
		/// Whether two values are equal.
		/// </summary>
		protected virtual bool AreValuesEqual(T value, T otherValue) {
			return Equals(value, otherValue);
		}

		/// <inheritdoc />
		protected internal override bool CultureValueEquals(LocalizableValue other, CultureInfo culture) {
			var otherValue = other as LocalizableValue<T>;
			if (otherValue == null) {
				return false;
			}
			return AreValuesEqual(GetCultureValue(culture, false), otherValue.GetCultureValue(culture, false));
		}

		/// <inheritdoc />
		protected internal override void CopyCultureValue(LocalizableValue source, CultureInfo culture) {
			var sourceValue = source as LocalizableValue<T>;
			if (sourceValue != null) {
				SetCultureValue(culture, sourceValue.GetCultureValue(culture, false));
			}
		}

		/// <inheritdoc />
		protected override void LoadCultureValue(CultureInfo culture) {
			if (culture == null) {
				return;
			}
			lock (_syncRoot) {
				if (_cultureValues.ContainsKey(culture) || _loadedCultures.Contains(culture)) {
					return;
				}
			}
			IResourceManager resourceManager = GetResourceManager();
			T value = null;
			if (resourceManager != null) {
				ResourceSet resourceSet = resourceManager.GetResourceSet(culture, true, false);
				if (resourceSet != null) {
					value = ReadResourceValue(resourceSet, ResourceItemName);
				}
			}
			lock (_syncRoot) {
				_loadedCultures.Add(culture);
				if (value != null && !_cultureValues.ContainsKey(culture)) {
					_cultureValues[culture] = value;
				}
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the value of the culture, read from the resource when it is not held. When the culture has
		/// no value, returns the empty value if <paramref name="shouldRequire"/> is set, null otherwise.
		/// </summary>
		public T GetCultureValue(CultureInfo culture, bool shouldRequire = true) {
			ValidateUtilities.CheckArgumentNull(culture, "culture");
			T value;
			if (!TryGetHeldValue(culture, out value)) {
				LoadCultureValue(culture);
				TryGetHeldValue(culture, out value);
			}
			return value ?? (shouldRequire ? GetEmptyValue() : null);
		}

		/// <summary>
		/// Returns the value of the culture; when it has none, the value of its parent cultures, then of the
		/// default culture.
		/// </summary>
		public T GetCultureValueWithFallback(CultureInfo culture, bool shouldRequire = true) {
			ValidateUtilities.CheckArgumentNull(culture, "culture");
			CultureInfo currentCulture = culture;
			while (true) {
				T value = GetCultureValue(currentCulture, false);
				if (value != null) {
					return value;
				}
				if (currentCulture.Equals(CultureInfo.InvariantCulture)) {
					break;
				}
				currentCulture = currentCulture.Parent;
			}
			CultureInfo defCulture = GeneralResourceStorage.DefCulture;
			if (defCulture != null && !defCulture.Equals(culture)) {
				T value = GetCultureValue(defCulture, false);
				if (value != null) {
					return value;
				}
			}
			return shouldRequire ? GetEmptyValue() : null;
		}

		/// <summary>
		/// Sets the value of the culture.
		/// </summary>
		public void SetCultureValue(CultureInfo culture, T value) {
			ValidateUtilities.CheckArgumentNull(culture, "culture");
			lock (_syncRoot) {
				_cultureValues[culture] = value;
			}
		}

		/// <inheritdoc />
		public override void ClearCultureValues() {
			lock (_syncRoot) {
				_cultureValues.Clear();
				_loadedCultures.Clear();
			}
		}

		/// <summary>
		/// Whether a value is held for the culture.
		/// </summary>
		public bool HasCultureValue(CultureInfo culture) {
			T value;
			return culture != null && TryGetHeldValue(culture, out value);
		}

		#endregion

	}

	#endregion

}
