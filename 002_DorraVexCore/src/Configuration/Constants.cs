/*
 * Holds fixed identifiers for the base package and several system schemas, pairing each schema's
 * Guid with its name. Every getter parses its literal again on each access and returns a fresh
 * Guid value, so callers share no state.
 */
namespace DorraVex.Core.Configuration
{
	using System;

	/// <exclude />
	internal static class Constants
	{
	#region Properties: Public
		/// <summary>
		/// The package identifier that ContactSchema writes into CreatedInPackageId; Guid parsing
		/// ignores letter case, so the lower-case copies there give an equal value.
		/// </summary>
		public static Guid BasePackageId {
			get { return new Guid("66E9E705-64B4-4DDA-925E-D1E05A389EB6");}
		}

		#region SysBaseEntity
		public static Guid SysBaseEntitySchemaUId {
			get { return new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");}
	}

		public static string SysBaseEntitySchemaName {
			get { return "SysBaseEntity"; }
		}
		#endregion

		#region SysBaseSchemaOperationRight
		public static Guid SysBaseSchemaOperationRightSchemaUId {
			get { return new Guid("233347BA-8FD9-990B-3AB7-A60E182C8A0D");}
	}

		public static string SysBaseSchemaOperationRightSchemaName {
			get { return "SysBaseSchemaOperationRight"; }
		}
		#endregion

		#region SysEntitySchemaOperationRight
		public static Guid SysEntitySchemaOperationRightSchemaUId {
			get { return new Guid("F028C2C5-FACC-4109-8CFA-75B2B6620527");}
	}

		public static string SysEntitySchemaOperationRightSchemaName {
			get { return "SysEntitySchemaOperationRight"; }
		}
		#endregion

		#region SysExtServiceOperationRight
		public static Guid SysExtServiceOperationRightSchemaUId {
			get { return new Guid("1EECC3F6-0C95-4E15-A18F-7C1400D7BC51");}
	}

		public static string SysExtServiceOperationRightSchemaName {
			get { return "SysExtServiceOperationRight"; }
		}
		#endregion

		#region SysAdminUnit
		public static Guid SysAdminUnitSchemaUId {
			get { return new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C");}
	}

		public static string SysAdminUnitSchemaName {
			get { return "SysAdminUnit"; }
		}
		#endregion

		#region SysBaseLookup
		/// <summary>
		/// The same value is set as ContactSchema's ParentSchemaUId, which ties that schema to its
		/// SysBaseLookupSchema base.
		/// </summary>
		public static Guid SysBaseLookupSchemaUId {
			get { return new Guid("DD293514-679A-43a5-B682-34F087AF1178");}
		}

/// <summary>
/// Unlike most regions here, this Guid has no matching name property.
/// </summary>
public static Guid SysCodeLookupSchemaUId {
			get { return new Guid("55728900-40F3-4d1b-B2E9-BD4728B5FAB6");}
	}

		public static string SysBaseLookupSchemaName {
			get { return "SysBaseLookup"; }
		}
		#endregion
		#endregion
	}
}
