namespace DorraVex.Common
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Resources;

	#region Class: LocalizableString

	/// <summary>
	/// String that has its own text for each culture. A text that is not set for a culture is read from the
	/// resource the string is bound to.
	/// </summary>
	[Serializable]
	public class LocalizableString : LocalizableValue<string>
	{

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalizableString"/> class.
		/// </summary>
		public LocalizableString() {
		}

		/// <summary>
		/// Initializes a new instance with the given text in the current culture.
		/// </summary>
		public LocalizableString(string value) {
			if (value != null) {
				Value = value;
			}
		}

		/// <summary>
		/// Initializes a new instance bound to the resource of the component: the resource item of the
		/// resource manager named after the component.
		/// </summary>
		public LocalizableString(string componentName, string resourceName)
			: base(null, componentName, resourceName) {
		}

		/// <summary>
		/// Initializes a new instance bound to the resource item of the resource manager of the storage.
		/// </summary>
		public LocalizableString(IResourceStorage resourceStorage, string resourceManagerName,
				string resourceItemName) : base(resourceStorage, resourceManagerName, resourceItemName) {
		}

		/// <summary>
		/// Initializes a new instance with the resource and the texts of the source.
		/// </summary>
		public LocalizableString(LocalizableString source) : base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// New empty string.
		/// </summary>
		public static LocalizableString Empty {
			get { return new LocalizableString(); }
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override string ReadResourceValue(ResourceSet resourceSet, string resourceItemName) {
			return resourceSet.GetString(resourceItemName);
		}

		/// <inheritdoc />
		protected override bool IsEmptyValue(string value) {
			return string.IsNullOrEmpty(value);
		}

		/// <inheritdoc />
		protected override string GetEmptyValue() {
			return string.Empty;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Whether the string is null or has no text in the current culture.
		/// </summary>
		public static bool IsNullOrEmpty(LocalizableString value) {
			return value == null || string.IsNullOrEmpty(value.Value);
		}

		/// <summary>
		/// Merges the source into the target: the target takes the texts that the source holds, and cultures
		/// that the source lacks keep the target's text. When the source is bound to another resource, the
		/// target is bound to it and drops its texts first. Returns the target, or the source when there is no
		/// target.
		/// </summary>
		public static LocalizableString Merge(LocalizableString target, LocalizableString source) {
			if (target == null || source == null || ReferenceEquals(target, source)) {
				return source;
			}
			if (source.HasResourceInfo) {
				bool isSameResource = target.ResourceManagerName == source.ResourceManagerName
					&& target.ResourceItemName == source.ResourceItemName;
				target.SetResourceInfo(source.ResourceStorage, source.ResourceManagerName, source.ResourceItemName,
					!isSameResource);
			}
			foreach (KeyValuePair<CultureInfo, string> cultureValue in source.CultureValues) {
				target.SetCultureValue(cultureValue.Key, cultureValue.Value);
			}
			return target;
		}

		/// <summary>
		/// Replaces the format items of the text in the current culture with the arguments.
		/// </summary>
		public string Format(params object[] args) {
			return string.Format(Value, args);
		}

		/// <inheritdoc />
		public override object Clone() {
			return new LocalizableString(this);
		}

		/// <summary>
		/// Returns the text in the current culture.
		/// </summary>
		public override string ToString() {
			return Value;
		}

		/// <summary>
		/// Returns the text of the string in the current culture.
		/// </summary>
		public static implicit operator string(LocalizableString value) {
			return value?.ToString();
		}

		/// <summary>
		/// Creates a string with the given text in the current culture.
		/// </summary>
		public static implicit operator LocalizableString(string value) {
			return new LocalizableString(value);
		}

		#endregion

	}

	#endregion

}
