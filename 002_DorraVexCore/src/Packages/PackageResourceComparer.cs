/*
 * Compares two sets of localizable values by key to find new, changed and deleted entries. Keys
 * are matched with nested scans, so each call is quadratic in the set sizes, and the results are
 * deferred LINQ sequences evaluated on enumeration. String values use ordinal equality, and image
 * values are compared by the MD5 hashes of their stream contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorraVex.Common;
using DorraVex.Common.Hash;
using DorraVex.Common.IO;
using DorraVex.Core;
using DorraVex.Core.Configuration;

namespace DorraVex.Core.Packages
{
	internal class PackageResourceComparer : IPackageResourceComparer
	{
		#region Methods: Private

		/// <summary>
		/// Both streams are read in full and their hash strings are compared ignoring case.
		/// </summary>
		private bool CompareStreamsByHash(Stream source, Stream target) {
			var sourceBytes = source.ReadAllBytes();
			var targetBytes = target.ReadAllBytes();

			string sourceHashValue = HashProvider.GetMD5HashByByteArray(sourceBytes);
			string targetHashValue = HashProvider.GetMD5HashByByteArray(targetBytes);
			return sourceHashValue.EqualsIgnoreCase(targetHashValue);
		}

		/// <summary>
		/// Two missing images count as equal, while one missing image counts as a difference.
		/// </summary>
		private bool CompareStreams(Stream source, Stream target) {
			if(source == null && target == null) {
				return true;
			}
			if(source == null || target == null) {
				return false;
			}
			return CompareStreamsByHash(source, target);
		}
		/// <summary>
		/// The branch follows the source value's type only. Any other resource type throws
		/// NotSupportedException while GetChanged is being enumerated.
		/// </summary>
		private bool AreResourceItemsEqual(SysLocalizableValue sourceValue, SysLocalizableValue targetValue) {
			switch(sourceValue.ResourceType) {
				case LocalizableResourceType.String:
					return sourceValue.Value == targetValue.Value;
				case LocalizableResourceType.BinaryImage:
				case LocalizableResourceType.SvgImage:
					return CompareStreams(sourceValue.ImageData, targetValue.ImageData);
				default:
					throw new NotSupportedException();
			}
		}

		#endregion

		#region Properties: Private

		private IHashProvider _hashProvider;
		/// <summary>
		/// The hash provider is created on first use and reused afterwards.
		/// </summary>
		private IHashProvider HashProvider => _hashProvider ?? (_hashProvider =
												   new HashProvider(IOFactory.Instance.GetDirectoryWrapper()));

		#endregion

		#region Methods: Public

		public IEnumerable<SysLocalizableValue> GetNew(IEnumerable<SysLocalizableValue> source,
			IEnumerable<SysLocalizableValue> target) {
			ValidateUtilities.CheckArgumentNull(source, "source");
			ValidateUtilities.CheckArgumentNull(target, "target");
			// The argument checks run at call time, even though filtering waits until the result
			// is enumerated.
			return source.Where(sourceValue => target.All(targetValue => targetValue.Key != sourceValue.Key));
		}

		public IEnumerable<SysLocalizableValue> GetChanged(IEnumerable<SysLocalizableValue> source,
			IEnumerable<SysLocalizableValue> target) {
			ValidateUtilities.CheckArgumentNull(source, "source");
			ValidateUtilities.CheckArgumentNull(target, "target");
			// A source value counts as changed when a target value with the same key differs from
			// it. Keys missing from the target are left to GetNew.
			return source.Where(sourceValue => target.Any(targetValue =>
				targetValue.Key == sourceValue.Key && !AreResourceItemsEqual(sourceValue, targetValue)));
		}

		public IEnumerable<SysLocalizableValue> GetDeleted(IEnumerable<SysLocalizableValue> source,
			IEnumerable<SysLocalizableValue> target) {
			ValidateUtilities.CheckArgumentNull(source, "source");
			ValidateUtilities.CheckArgumentNull(target, "target");
			// This is the reverse of GetNew: it returns target entries whose key has no
			// counterpart in the source.
			return target.Where(targetValue => source.All(sourceValue => sourceValue.Key != targetValue.Key));
		}

		#endregion
	}
}
