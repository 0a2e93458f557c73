namespace DorraVex.Common
{
	using System;
	using System.Collections.ObjectModel;
	using System.Globalization;

	#region Class: LocalizableValueCollection

	/// <summary>
	/// Collection of localizable values.
	/// </summary>
	[Serializable]
	public class LocalizableValueCollection : Collection<LocalizableValue>
	{

		#region Methods: Public

		/// <summary>
		/// Returns the value bound to the resource item of the given name, or null.
		/// </summary>
		public LocalizableValue FindByItemName(string resourceItemName) {
			foreach (LocalizableValue value in this) {
				if (value != null && value.ResourceItemName == resourceItemName) {
					return value;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the values whose value in the culture differs from the value of the same resource item of
		/// the other collection, or that the other collection lacks.
		/// </summary>
		public LocalizableValueCollection GetDifferenceByValues(LocalizableValueCollection other,
				CultureInfo culture) {
			ValidateUtilities.CheckArgumentNull(other, "other");
			ValidateUtilities.CheckArgumentNull(culture, "culture");
			var result = new LocalizableValueCollection();
			foreach (LocalizableValue value in this) {
				if (value == null) {
					continue;
				}
				LocalizableValue otherValue = other.FindByItemName(value.ResourceItemName);
				if (otherValue == null || !value.CultureValueEquals(otherValue, culture)) {
					result.Add(value);
				}
			}
			return result;
		}

		/// <summary>
		/// Sets the value in the culture of each value of the collection to the value of the same resource item
		/// of the difference.
		/// </summary>
		public void ApplyDifferenceByName(LocalizableValueCollection difference, CultureInfo culture) {
			ValidateUtilities.CheckArgumentNull(difference, "difference");
			ValidateUtilities.CheckArgumentNull(culture, "culture");
			foreach (LocalizableValue differenceValue in difference) {
				if (differenceValue == null) {
					continue;
				}
				LocalizableValue value = FindByItemName(differenceValue.ResourceItemName);
				value?.CopyCultureValue(differenceValue, culture);
			}
		}

		#endregion

	}

	#endregion

}
