/*
 * Defines the internal TotpSetupToken schema. It has the same shape as TotpSecret, with an extra
 * TokenValue column between the SysAdminUnit lookup and SecretValue. One static UId property feeds
 * the schema identity and every column's created and modified ids. CreateEntity returns typed
 * TotpSetupToken entities.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	#region Class: TotpSetupTokenSchema

	/// <exclude/>
	internal class TotpSetupTokenSchema : SysBaseEntitySchema
	{

		#region Constants: Public

		/// <summary>
		/// Must match the Name literal assigned in InitializeProperties.
		/// </summary>
		public const string TotpSetupTokenSchemaName = "TotpSetupToken";

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the TotpSetupToken schema.
		/// </summary>
		public static Guid TotpSetupTokenSchemaUId { get; } = new Guid("af9e946e-5cde-4815-bbb7-ceb90119a413");

		#endregion

		#region Constructors: Public

		public TotpSetupTokenSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) {
		}

		public TotpSetupTokenSchema(TotpSetupTokenSchema source)
			: base(source) {
		}

		public TotpSetupTokenSchema(TotpSetupTokenSchema source, bool isShallowClone)
			: base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base runs first, so the identity set here replaces the base's values.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = TotpSetupTokenSchemaUId;
			Name = "TotpSetupToken";
			// Same parent id as TotpSecretSchema.
			ParentSchemaUId = new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0");
		}

		/// <summary>
		/// The base columns come first, then SysAdminUnit, TokenValue and SecretValue, in that
		/// order.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(CreateSysAdminUnitColumn());
			Columns.Add(CreateTokenValueColumn());
			Columns.Add(CreateSecretValueColumn());
		}

		/// <summary>
		/// References the same schema as TotpSecretSchema's SysAdminUnit column, but keeps a
		/// distinct column UId because each schema owns its own column ids.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSysAdminUnitColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup")) {
				ReferenceSchemaUId = new Guid("84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C"),
				EntitySchemaManagerName = "SystemEntitySchemaManager",
				UId = new Guid("c0c3a595-596d-5287-a6b7-988153d6bfaa"),
				Name = "SysAdminUnit",
				IsIndexed = true,
				CreatedInSchemaUId = TotpSetupTokenSchemaUId,
				ModifiedInSchemaUId = TotpSetupTokenSchemaUId,
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// SysAdminUnit and TokenValue are the only columns here flagged IsIndexed; SecretValue
		/// below is not.
		/// </summary>
		protected virtual EntitySchemaColumn CreateTokenValueColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("fa64398c-dbf0-5e71-b023-59a8ae43e1b0"),
				Name = "TokenValue",
				IsIndexed = true,
				CreatedInSchemaUId = TotpSetupTokenSchemaUId,
				ModifiedInSchemaUId = TotpSetupTokenSchemaUId,
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		/// <summary>
		/// Same name and type as the SecretValue column in TotpSecretSchema, but with its own
		/// column UId.
		/// </summary>
		protected virtual EntitySchemaColumn CreateSecretValueColumn() {
			return new EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("MediumText")) {
				UId = new Guid("4f69e73c-8202-5536-a917-9ddab7998cca"),
				Name = "SecretValue",
				CreatedInSchemaUId = TotpSetupTokenSchemaUId,
				ModifiedInSchemaUId = TotpSetupTokenSchemaUId,
				CreatedInPackageId = Constants.BasePackageId
			};
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the typed TotpSetupToken entity.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection) {
			return new TotpSetupToken(userConnection);
		}

		public override object Clone() {
			return new TotpSetupTokenSchema(this);
		}

		public override EntitySchema CloneShallow() {
			return new TotpSetupTokenSchema(this, true);
		}

		#endregion

	}

	#endregion

}
