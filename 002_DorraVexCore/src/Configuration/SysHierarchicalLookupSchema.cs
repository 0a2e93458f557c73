namespace DorraVex.Core.Configuration {

	#region Class: SysHierarchicalLookupSchema

	/// <exclude/>
	[DorraVex.Core.Entities.IsVirtual]
	public class SysHierarchicalLookupSchema : SysBaseLookupSchema {

		#region Constructors: Public

		/// <summary>
		/// Marked IsVirtual. Reference lists derive from it to gain a Parent column that lets
		/// records nest under another record of the same list.
		/// </summary>
		public SysHierarchicalLookupSchema(DorraVex.Core.Entities.EntitySchemaManager entitySchemaManager)
			: base (entitySchemaManager) {
		}

		public SysHierarchicalLookupSchema(SysHierarchicalLookupSchema source)
			: base (source) {
		}

		public SysHierarchicalLookupSchema(SysHierarchicalLookupSchema source, bool isShallowClone)
			: base (source, isShallowClone) {
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Инициализирует свойства схемы данных.
		/// </summary>
		protected override void InitializeProperties() {
			base.InitializeProperties();
			UId = new System.Guid("{3554AEAC-8CFE-4bd3-B349-019B58126D48}");
			Name = "HierarchicalLookup";
			ParentSchemaUId = new System.Guid("{DD293514-679A-43a5-B682-34F087AF1178}");
		}

		/// <summary>
		/// Инициализирует колонки схемы данных.
		/// </summary>
		protected override void InitializeColumns() {
			base.InitializeColumns();
			Columns.Add(HierarchyColumn);
		}

		/// <summary>
		/// Инициализирует колонку, которая определяет иерархию.
		/// </summary>
		protected override void InitializeHierarchyColumn() {
			// Replaces whatever hierarchy column the base set; InitializeColumns then adds this
			// same object to Columns.
			base.InitializeHierarchyColumn();
			HierarchyColumn = CreateParentColumn();
		}

		/// <summary>
		/// Создает описание колонки <see cref="SysHierarchicalLookup.Parent"/>.
		/// </summary>
		/// <returns>Описание колонки <see cref="SysHierarchicalLookup.Parent"/>.</returns>
		protected virtual DorraVex.Core.Entities.EntitySchemaColumn CreateParentColumn() {
			DorraVex.Core.Entities.EntitySchemaColumn column = new DorraVex.Core.Entities.EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup"));
			// The reference points at this schema's own UId as read at call time, so Parent refers
			// to records of the same schema, which is what allows nesting.
			column.ReferenceSchemaUId = UId;
			column.EntitySchemaManagerName = "SystemEntitySchemaManager";
			column.UId = new System.Guid("{527B9E4E-7DBF-4721-A112-72B423B3365A}");
			column.Name = "Parent";
			column.IsIndexed = true;
			column.IsCascade = true;
			// Same UId as set in InitializeProperties, written here as a separate literal.
			column.CreatedInSchemaUId = new System.Guid("3554AEAC-8CFE-4bd3-B349-019B58126D48");
			column.ModifiedInSchemaUId = new System.Guid("3554AEAC-8CFE-4bd3-B349-019B58126D48");
			column.CreatedInPackageId = new System.Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6");
			return column;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Создает экземпляр оболочки сущности для схемы данных.
		/// </summary>
		/// <param name="userConnection">Подключение к базе данных от имени пользователя.</param>
		/// <returns>Экземпляр оболочки сущности для схемы данных.</returns>
		public override DorraVex.Core.Entities.Entity CreateEntity(UserConnection userConnection) {
			return new SysHierarchicalLookup(userConnection);
		}

		public override object Clone() {
			return new SysHierarchicalLookupSchema(this);
		}

		#endregion

	}

	#endregion

}
