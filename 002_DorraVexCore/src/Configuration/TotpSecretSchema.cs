/*
 * Defines the internal TotpSecret schema: two columns on top of the base entity schema, a
 * SysAdminUnit lookup and the secret text. CreateEntity returns typed TotpSecret entities. A
 * single static UId property supplies the schema identity and both columns' created and modified
 * ids, so they cannot drift apart.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: TotpSecretSchema

	/// <exclude/>
	internal class TotpSecretSchema : SysBaseEntitySchema
	{

		#region Constants: Public

		/// <summary>
		/// Holds the same text that InitializeProperties assigns to Name as a literal, so the two
		/// must be kept equal.
		/// </summary>
		public const string TotpSecretSchemaName = "TotpSecret";

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the TotpSecret schema.
		/// </summary>
		public static Guid TotpSecretSchemaUId { get; } = new Guid("910fafa2-398e-4456-80fc-c812b7cb6c33");

		#endregion

		#region Constructors: Public

		public TotpSecretSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public TotpSecretSchema(TotpSecretSchema source)
			: base(source) {
		}

		public TotpSecretSchema(TotpSecretSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base runs first, so the identity set here replaces the base's values.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = TotpSecretSchemaUId;
			Name = "TotpSecret";
			// Same parent id as TotpSetupTokenSchema and the SysBaseEntitySchema views in this
			// namespace.
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		/// <summary>
		/// The base columns come first, then SysAdminUnit, then SecretValue.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysAdminUnitColumn());
			Columns.Add(CreateSecretValueColumn());
		}

		/// <summary>
		/// Lookup resolved through SystemEntitySchemaManager and flagged IsIndexed.
		/// TotpSetupTokenSchema has a column with the same name that references the same schema,
		/// but with its own column UId.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysAdminUnitColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("c0333cf5-43d6-5390-96e7-a274d0226bde"),
				Name = "SysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = TotpSecretSchemaUId,
				ModifiedInSchemaUId = TotpSecretSchemaUId,
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// The secret is stored as MediumText and, unlike SysAdminUnit, is not flagged IsIndexed.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSecretValueColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("c3621a74-5dfb-563d-abc3-9964ff30e2c9"),
				Name = "SecretValue",
				CreatedInSchemaUId = TotpSecretSchemaUId,
				ModifiedInSchemaUId = TotpSecretSchemaUId,
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed TotpSecret entity rather than a generic Entity bound to the schema.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new TotpSecret(userConnection);
		}

		public override object Clone() {
			return new TotpSecretSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new TotpSecretSchema(this, true);
		}

		#endregion

	}

	#endregion

}
