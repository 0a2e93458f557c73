/*
 * Defines the SysSettingsValue table, where each row ties a system setting and an administration
 * unit to a value. Besides the two indexed lookups, an IsDef flag and a Position integer, each row
 * carries one column per value type: text, integer, float, boolean, date-time, Guid and binary.
 * The SysSettingsValue entity maps each of these to a typed property, and it reads and writes the
 * binary column as a stream. Column names here must match the strings that entity uses.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: SysSettingsValueSchema

	/// <exclude/>
	public class SysSettingsValueSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		public SysSettingsValueSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public SysSettingsValueSchema(SysSettingsValueSchema source)
			: base(source) {
		}

		public SysSettingsValueSchema(SysSettingsValueSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		protected override void InitializeProperties() {
			base.InitializeProperties();
			// Every column below repeats this UId as CreatedInSchemaUId and ModifiedInSchemaUId,
			// so a change here must be made in all eleven.
			UId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F");
			Name = "SysSettingsValue";
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		protected override void InitializeColumns() {
			// Base columns are added first, then these eleven in a fixed order: the two lookups,
			// IsDef and Position, then the seven typed value columns.
			base.InitializeColumns();
			Columns.Add(CreateSysSettingsColumn());
			Columns.Add(CreateSysAdminUnitColumn());
			Columns.Add(CreateIsDefColumn());
			Columns.Add(CreatePositionColumn());
			Columns.Add(CreateTextValueColumn());
			Columns.Add(CreateIntegerValueColumn());
			Columns.Add(CreateFloatValueColumn());
			Columns.Add(CreateBooleanValueColumn());
			Columns.Add(CreateDateTimeValueColumn());
			Columns.Add(CreateGuidValueColumn());
			Columns.Add(CreateBinaryValueColumn());
		}

		/// <summary>
		/// Points at the SysSettingsSchema UId. The entity reads its value as SysSettingsId and the
		/// related record as SysSettings, caching that record until the identifier is set again.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysSettingsColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("27AEADD6-D508-4572-8061-5B55B667C902"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("94d49798-2510-559a-b4a1-c2cd4b9da9fd"),
				Name = "SysSettings",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				ModifiedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Lookup to the administration unit schema. Both lookups are indexed, while the flag,
		/// position and value columns are not.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysAdminUnitColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("b93b73ce-1f8b-56c2-9ce3-1dc0da5451d8"),
				Name = "SysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				ModifiedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// IsDef and Position sit between the lookups and the value columns, and the entity reads
		/// them as bool and int.
		/// </summary>
		protected virtual EntitySchemaColumn CreateIsDefColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("7a693997-209c-5de3-bed9-2ba61d5cafb7"),
				Name = "IsDef",
				CreatedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				ModifiedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreatePositionColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("51d0f7d5-ce03-5305-8b7a-564cb2009c5b"),
				Name = "Position",
				CreatedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				ModifiedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// MaxSizeText, so long text fits, unlike the MediumText columns of the other settings
		/// schemas.
		/// </summary>
		protected virtual EntitySchemaColumn CreateTextValueColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MaxSizeText")) {
				UId = new Guid("0469ef78-f0e0-508d-a2ee-8baf64ee1e9a"),
				Name = "TextValue",
				CreatedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				ModifiedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateIntegerValueColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer")) {
				UId = new Guid("c4528824-10ce-55bf-8f9a-2090f51dd866"),
				Name = "IntegerValue",
				CreatedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				ModifiedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// The entity reads this Float data value type as decimal, not double.
		/// </summary>
		protected virtual EntitySchemaColumn CreateFloatValueColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Float")) {
				UId = new Guid("4afead76-12b8-5368-93fd-b45c3b1783af"),
				Name = "FloatValue",
				CreatedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				ModifiedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateBooleanValueColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean")) {
				UId = new Guid("0f79848b-2edb-5d83-948a-55110336f2da"),
				Name = "BooleanValue",
				CreatedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				ModifiedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		protected virtual EntitySchemaColumn CreateDateTimeValueColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("DateTime")) {
				UId = new Guid("b7177928-4732-54ee-967a-fcd9dd6ec995"),
				Name = "DateTimeValue",
				CreatedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				ModifiedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Holds a Guid value for the setting, separate from the identifiers in the two lookup
		/// columns.
		/// </summary>
		protected virtual EntitySchemaColumn CreateGuidValueColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid")) {
				UId = new Guid("663805b0-902b-58fd-a53e-e510c389f765"),
				Name = "GuidValue",
				CreatedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				ModifiedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Binary data type. Unlike the other value columns, the entity accesses it as a Stream
		/// through GetStreamValue and SetStreamValue.
		/// </summary>
		protected virtual EntitySchemaColumn CreateBinaryValueColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Binary")) {
				UId = new Guid("88d3225f-86de-583c-8db3-3f45e25dc872"),
				Name = "BinaryValue",
				CreatedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				ModifiedInSchemaUId = new Guid("951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F"),
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed SysSettingsValue entity, so callers get typed value properties instead
		/// of reading columns by name.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new SysSettingsValue(userConnection);
		}

		public override object Clone() {
			return new SysSettingsValueSchema(this);
		}

		/// <summary>
		/// Passes true to the base constructor for a shallow copy, while Clone uses the
		/// one-argument constructor instead.
		/// </summary>
		public override EntitySchema CloneShallow() {
			return new SysSettingsValueSchema(this, true);
		}

		#endregion

	}

	#endregion

}
