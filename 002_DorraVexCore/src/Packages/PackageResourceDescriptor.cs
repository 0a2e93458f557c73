using System;
using DorraVex.Common;
using DorraVex.Core;

namespace DorraVex.Core.Packages
{
	/// <summary>
	/// Resource descriptor. This class describes the resource package, including stored resources.
	/// </summary>
	[Serializable]
	public abstract class PackageResourceDescriptor : Descriptor
	{

		#region Constructors: Protected

		protected PackageResourceDescriptor() {}

		#endregion

		#region Properties: Public

		private string _name;
		/// <inheritdoc />
		public override string Name {
			get {
				return _name;
			}
			set {
				// An invalid name throws before any state changes, so a failed set leaves Name and
				// OldName untouched.
				if(!value.IsValidPackageResourceName()) {
					throw new DorraVex.Common.InvalidNameException(string.Format(new LocalizableString("DorraVex.Core",
						"MetaItem.Exception.NameIsNotValidIdentifier"), value));

				}
				_name = value;
				// OldName records the first valid name that was set and is not overwritten by
				// later renames.
				if(string.IsNullOrEmpty(OldName)) {
					OldName = _name;
				}
			}
		}

		/// <summary>
		/// Resource culture.
		/// </summary>
		public string CultureName { get; set; }

		/// <summary>
		/// Indicates that LocalChanged field in localizable value is changed.
		/// </summary>
		public bool IsLocalChanged { get; set; }

		#endregion

	}
}
