namespace DorraVex.Core.DcmProcess
{
	using System;
	using System.Security;
	using DorraVex.Common;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;

	#region Class: DcmSchemaManager

	/// <summary>
	/// DCM schema manager.
	/// </summary>
	public class DcmSchemaManager : BaseProcessSchemaManager<DcmSchema>
	{
		#region Constants: Private

		private const string ResourceGroupName = "DorraVex.Core";

		#endregion

		#region Properties: Protected

		/// <inheritdoc />
		protected override string ItemTypeName {
			get {
				return "Case";
			}
		}

		/// <inheritdoc />
		protected override bool CanUseUserProperties {
			get {
				return true;
			}
		}

		/// <inheritdoc />
		protected override string[] SysSchemaUserPropertyRightsOperations {
			get {
				// Lists the operation the base checks for user property rights; it matches the
				// operation used in CheckOperationUserRights.
				return new[] { "CanManageDcm" };
			}
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public override string ItemCaption {
			get {
				return new LocalizableString(ResourceGroupName, "DcmSchemaManager.ItemCaption");
			}
		}

		/// <inheritdoc />
		public override string ResourceManagerName {
			get {
				return ResourceGroupName;
			}
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override DcmSchema InitializeDefSchema() {
			return new DcmSchema(this);
		}

		/// <inheritdoc />
		protected override IInterpretationValidator<DcmSchema> CreateInterpretationValidator(UserConnection userConnection) {
			return new DcmInterpretationValidator(userConnection);
		}

		/// <inheritdoc />
		protected override EntityCollection GetSchemaSources(DcmSchema schema, Guid schemaId, UserConnection userConnection) {
			// Schema info is brought up to date before the source collection is built.
			ActualizeSchemaInfo(schema, schemaId, userConnection);
			return SchemaCodeGenerator<DcmSchema>.CreateSourcesEntityCollection(userConnection);
		}

		/// <inheritdoc />
		protected override ISchemaManagerItem<DcmSchema> CreateItem() {
			return new DcmSchemaManagerItem(this);
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Sets is dcm schema enabled.
		/// </summary>
		/// <param name="schemaUId">Schema UID.</param>
		/// <param name="enabled">Is enabled.</param>
		internal virtual void SetEnabled(Guid schemaUId, bool enabled) {
			// Enabled state is kept as a property of the root item, so changing it does not touch
			// the schema body.
			GetRootItem(schemaUId).SetPropertyValue<bool>(schema => schema.Enabled, enabled);
		}

		/// <summary>
		/// Gets if the dcm schema is enabled.
		/// </summary>
		/// <param name="schemaUId">Schema UID.</param>
		/// <returns>Is enabled.</returns>
		internal virtual bool GetIsEnabled(Guid schemaUId) {
			return GetRootItem(schemaUId).GetPropertyValue<bool>(schema => schema.Enabled);
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected internal override bool CheckOperationUserRights(UserConnection userConnection) {
			// Changes are allowed only for general connections whose user may run the operation
			// "CanManageDcm"; otherwise this throws rather than returning false.
			if (userConnection.CurrentUser.ConnectionType != UserType.General
				|| !userConnection.DBSecurityEngine.GetCanExecuteOperation("CanManageDcm")) {
				throw new SecurityException(new LocalizableString(ResourceGroupName, "SchemaManager.Exception.NoRightForModify"));
			}
			return true;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Case schemas have no code generator: their sources are an empty collection, see
		/// GetSchemaSources.
		/// </summary>
		public override SchemaCodeGenerator<DcmSchema> GetGenerator(UserConnection userConnection) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// A case is enabled by its own <see cref="DcmSchema.Enabled"/>.
		/// </summary>
		public override bool GetIsProcessEnabled(Guid schemaId) {
			return GetIsEnabled(GetItemById(schemaId).UId);
		}

		#endregion
	}

	#endregion
}
