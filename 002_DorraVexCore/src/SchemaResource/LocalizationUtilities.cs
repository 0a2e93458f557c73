/*
 * Reflection checks that decide whether a type is a localizable string, a localizable meta item,
 * or a collection of such items.
 */
using System;
using System.Collections.Generic;
using DorraVex.Common;

namespace DorraVex.Core.SchemaResource
{
	internal static class LocalizationUtilities
	{
		private static readonly Type _localizableStringType = typeof(LocalizableString);
		private static readonly Type _localizableMetaItemType = typeof(ILocalizableMetaItem);
		private static readonly Type _localizableMetaItemCollectionType = typeof(IEnumerable<ILocalizableMetaItem>);
		private static readonly Type _metaItemCollectionType = typeof(IEnumerable<IMetaItem>);

		/// <summary>
		/// The type must be assignable to both enumerable interfaces; passing only one of the two
		/// checks returns false.
		/// </summary>
		internal static bool IsLocalizableMetaItemCollectionType(Type type) {
			return _localizableMetaItemCollectionType.IsAssignableFrom(type)
				&& _metaItemCollectionType.IsAssignableFrom(type);
		}

		internal static bool IsLocalizableMetaItemType(Type type) {
			return _localizableMetaItemType.IsAssignableFrom(type);
		}

		/// <summary>
		/// Uses exact equality, unlike the checks above, so subclasses of LocalizableString are not
		/// matched.
		/// </summary>
		internal static bool IsLocalizableStringType(Type type) {
			return type == _localizableStringType;
		}
	}

}
