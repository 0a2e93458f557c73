/*
 * Defines a data schema for rows that pair an admin unit with four Boolean rights (read, append,
 * edit, delete), an integer Position and a Guid SubjectSchemaUId. InitializeProperties sets the
 * schema's identity and parent. InitializeColumns adds each of the schema's own columns only when
 * no column with the guarded UId is already present. Each column is built by its own protected
 * virtual factory, so a derived schema can replace one definition without touching the rest.
 * CreateEntity produces entity wrappers bound to this schema instance, and Clone and CloneShallow
 * copy the schema through the copy constructors.
 */
namespace DorraVex.Core.Configuration
{

	#region Class: SysExtServiceOperationRightSchema

	/// <exclude/>
	public class SysExtServiceOperationRightSchema : SysBaseEntitySchema
	{

		#region Constructors: Public

		/// <summary>
		/// Hands the manager to the base class; this class adds no state of its own.
		/// </summary>
		public SysExtServiceOperationRightSchema(DorraVex.Core.Entities.EntitySchemaManager entitySchemaManager)
			: base (entitySchemaManager) {
		}

		/// <summary>
		/// Copy constructor used by CloneShallow with isShallowClone set to true; the flag is
		/// passed on to the base unchanged.
		/// </summary>
		public SysExtServiceOperationRightSchema(SysExtServiceOperationRightSchema source, bool isShallowClone)
			: base (source, isShallowClone) {
		}

		/// <summary>
		/// Full copy constructor; Clone goes through it.
		/// </summary>
		public SysExtServiceOperationRightSchema(SysExtServiceOperationRightSchema source)
			: base (source) {
		}

		#endregion

		#region Constants: Columns: Private virtual

		/// <summary>
		/// Builds a new Guid from the literal on every read, so each read yields the same value;
		/// CreatePositionColumn uses it as the Position column's UId.
		/// </summary>
		private static System.Guid PositionColumnUId {
			get {
				return new System.Guid("{A72532BA-4755-4B2F-8079-C382AE6D0E9A}");
			}
		}

		/// <summary>
		/// Used both by the existence check in InitializeColumns and by
		/// CreateSubjectSchemaUIdColumn, so the check and the created column share one UId.
		/// </summary>
		private static System.Guid SubjectSchemaUIdColumnUId {
			get {
				return new System.Guid("{134C280F-F7A7-4AC5-BEEB-4AB1ED9E4FF5}");
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Инициализирует свойства схемы данных.
		/// </summary>
		/// <seealso cref="Column"/>
		/// <seealso cref="Index"/>
		protected override void InitializeProperties()  {
			// The base runs first so that the assignments below override whatever values it set.
			base.InitializeProperties();
			UId = Constants.SysExtServiceOperationRightSchemaUId;
			Name = Constants.SysExtServiceOperationRightSchemaName;
			// The parent is the base entity schema, which matches the class this schema inherits
			// from.
			ParentSchemaUId = Constants.SysBaseEntitySchemaUId;
			CreatedInPackageId = Constants.BasePackageId;
			// Marks the schema as a table rather than a database view, with deny record rights
			// turned off.
			IsDBView = false;
			UseDenyRecordRights = false;
		}

		/// <summary>
		/// Инициализирует колонки схемы данных.
		/// </summary>
		/// <seealso cref="Column"/>
		/// <seealso cref="Index"/>
		protected override void InitializeColumns() {
			// Base columns are set up first, and this schema's columns are appended after them.
			base.InitializeColumns();
			// Each guard skips its factory when a column with that UId already exists, which
			// avoids duplicates and keeps the existing definition. For example, if Columns already
			// holds the CanRead UId, CreateCanReadColumn is never called.
			if (Columns.FindByUId(new System.Guid("97f4a95d-413d-4547-b91d-00f254fe8778")) == null) {
				Columns.Add(CreateSysAdminUnitColumn());
			}
			if (Columns.FindByUId(new System.Guid("1358d8f4-b264-4fde-add8-ecc4e524f1c2")) == null) {
				Columns.Add(CreateCanReadColumn());
			}
			if (Columns.FindByUId(new System.Guid("13b284a4-51f7-435a-9a99-fa08987288b4")) == null) {
				Columns.Add(CreateCanAppendColumn());
			}
			if (Columns.FindByUId(new System.Guid("f3702857-5708-49bd-95b6-d1f6bb9b4596")) == null) {
				Columns.Add(CreateCanEditColumn());
			}
			if (Columns.FindByUId(new System.Guid("8e4563c4-b20c-45da-b3db-f6b4584ed69c")) == null) {
				Columns.Add(CreateCanDeleteColumn());
			}
			if (Columns.FindByUId(new System.Guid("f60bf434-19e5-4c3c-aec8-2a27a5022d71")) == null) {
				Columns.Add(CreatePositionColumn());
			}
			if (Columns.FindByUId(SubjectSchemaUIdColumnUId) == null) {
				Columns.Add(CreateSubjectSchemaUIdColumn());
			}
		}

		/// <summary>
		/// Создает и возвращает описание колонки <see cref="SysExtServiceOperationRight.SysAdminUnit"/>.
		/// </summary>
		/// <returns>Описание колонки <see cref="SysExtServiceOperationRight.SysAdminUnit"/>.</returns>
		protected virtual DorraVex.Core.Entities.EntitySchemaColumn CreateSysAdminUnitColumn() {
			// A Lookup column that points at the admin unit schema. It is indexed, and IsCascade
			// is set on it.
			DorraVex.Core.Entities.EntitySchemaColumn column = new DorraVex.Core.Entities.EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Lookup"));
			// The same UId is tested in InitializeColumns, so changing it here alone would stop
			// the guard from matching.
			column.UId = new System.Guid("97f4a95d-413d-4547-b91d-00f254fe8778");
			column.Name = "SysAdminUnit";
			column.ReferenceSchemaUId = Constants.SysAdminUnitSchemaUId;
			column.IsIndexed = true;
			column.IsCascade = true;
			column.CreatedInSchemaUId = Constants.SysExtServiceOperationRightSchemaUId;
			column.ModifiedInSchemaUId = Constants.SysExtServiceOperationRightSchemaUId;
			column.CreatedInPackageId = Constants.BasePackageId;
			// For this lookup, the value name ends in Id and holds the referenced key, while the
			// display name ends in Name. The Boolean, Integer and Guid columns use their plain
			// Name for both.
			column.ColumnValueName = "SysAdminUnitId";
			column.DisplayColumnValueName = "SysAdminUnitName";
			return column;
		}

		/// <summary>
		/// Создает и возвращает описание колонки <see cref="SysExtServiceOperationRight.CanRead"/>.
		/// </summary>
		/// <returns>Описание колонки <see cref="SysExtServiceOperationRight.CanRead"/>.</returns>
		protected virtual DorraVex.Core.Entities.EntitySchemaColumn CreateCanReadColumn() {
			// A Boolean flag column that is created and modified in this schema, like the other
			// rights flags below.
			DorraVex.Core.Entities.EntitySchemaColumn column = new DorraVex.Core.Entities.EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean"));
			column.UId = new System.Guid("1358d8f4-b264-4fde-add8-ecc4e524f1c2");
			column.Name = "CanRead";
			column.CreatedInSchemaUId = Constants.SysExtServiceOperationRightSchemaUId;
			column.ModifiedInSchemaUId = Constants.SysExtServiceOperationRightSchemaUId;
			column.CreatedInPackageId = Constants.BasePackageId;
			column.ColumnValueName = "CanRead";
			column.DisplayColumnValueName = "CanRead";
			return column;
		}

		/// <summary>
		/// Создает и возвращает описание колонки <see cref="SysExtServiceOperationRight.CanAppend"/>.
		/// </summary>
		/// <returns>Описание колонки <see cref="SysExtServiceOperationRight.CanAppend"/>.</returns>
		protected virtual DorraVex.Core.Entities.EntitySchemaColumn CreateCanAppendColumn() {
			// Built the same way as CanRead, differing only in UId and names.
			DorraVex.Core.Entities.EntitySchemaColumn column = new DorraVex.Core.Entities.EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean"));
			column.UId = new System.Guid("13b284a4-51f7-435a-9a99-fa08987288b4");
			column.Name = "CanAppend";
			column.CreatedInSchemaUId = Constants.SysExtServiceOperationRightSchemaUId;
			column.ModifiedInSchemaUId = Constants.SysExtServiceOperationRightSchemaUId;
			column.CreatedInPackageId = Constants.BasePackageId;
			column.ColumnValueName = "CanAppend";
			column.DisplayColumnValueName = "CanAppend";
			return column;
		}

		/// <summary>
		/// Создает и возвращает описание колонки <see cref="SysExtServiceOperationRight.CanEdit"/>.
		/// </summary>
		/// <returns>Описание колонки <see cref="SysExtServiceOperationRight.CanEdit"/>.</returns>
		protected virtual DorraVex.Core.Entities.EntitySchemaColumn CreateCanEditColumn() {
			// Built the same way as CanRead, differing only in UId and names.
			DorraVex.Core.Entities.EntitySchemaColumn column = new DorraVex.Core.Entities.EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean"));
			column.UId = new System.Guid("f3702857-5708-49bd-95b6-d1f6bb9b4596");
			column.Name = "CanEdit";
			column.CreatedInSchemaUId = Constants.SysExtServiceOperationRightSchemaUId;
			column.ModifiedInSchemaUId = Constants.SysExtServiceOperationRightSchemaUId;
			column.CreatedInPackageId = Constants.BasePackageId;
			column.ColumnValueName = "CanEdit";
			column.DisplayColumnValueName = "CanEdit";
			return column;
		}

		/// <summary>
		/// Создает и возвращает описание колонки <see cref="SysExtServiceOperationRight.CanDelete"/>.
		/// </summary>
		/// <returns>Описание колонки <see cref="SysExtServiceOperationRight.CanDelete"/>.</returns>
		protected virtual DorraVex.Core.Entities.EntitySchemaColumn CreateCanDeleteColumn() {
			// Built the same way as CanRead, differing only in UId and names.
			DorraVex.Core.Entities.EntitySchemaColumn column = new DorraVex.Core.Entities.EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Boolean"));
			column.UId = new System.Guid("8e4563c4-b20c-45da-b3db-f6b4584ed69c");
			column.Name = "CanDelete";
			column.CreatedInSchemaUId = Constants.SysExtServiceOperationRightSchemaUId;
			column.ModifiedInSchemaUId = Constants.SysExtServiceOperationRightSchemaUId;
			column.CreatedInPackageId = Constants.BasePackageId;
			column.ColumnValueName = "CanDelete";
			column.DisplayColumnValueName = "CanDelete";
			return column;
		}

		protected virtual DorraVex.Core.Entities.EntitySchemaColumn CreatePositionColumn() {
			// A plain Integer column with no reference schema.
			DorraVex.Core.Entities.EntitySchemaColumn column = new DorraVex.Core.Entities.EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Integer"));
			// The UId comes from the PositionColumnUId property rather than from an inline
			// literal.
			column.UId = PositionColumnUId;
			column.Name = "Position";
			column.CreatedInSchemaUId = Constants.SysExtServiceOperationRightSchemaUId;
			column.ModifiedInSchemaUId = Constants.SysExtServiceOperationRightSchemaUId;
			column.CreatedInPackageId = Constants.BasePackageId;
			column.ColumnValueName = "Position";
			column.DisplayColumnValueName = "Position";
			return column;
		}

		protected virtual DorraVex.Core.Entities.EntitySchemaColumn CreateSubjectSchemaUIdColumn() {
			// Stored as a raw Guid rather than a Lookup, so no reference schema is set and no
			// referenced schema constrains the value.
			DorraVex.Core.Entities.EntitySchemaColumn column = new DorraVex.Core.Entities.EntitySchemaColumn(this, DataValueTypeManager.GetInstanceByName("Guid"));
			column.UId = SubjectSchemaUIdColumnUId;
			column.Name = "SubjectSchemaUId";
			column.CreatedInSchemaUId = Constants.SysExtServiceOperationRightSchemaUId;
			column.ModifiedInSchemaUId = Constants.SysExtServiceOperationRightSchemaUId;
			column.CreatedInPackageId = Constants.BasePackageId;
			column.ColumnValueName = "SubjectSchemaUId";
			column.DisplayColumnValueName = "SubjectSchemaUId";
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
			// The initializer assigns Schema after construction, which ties the new entity to this
			// exact schema object, including any column factories overridden by a derived schema.
			return new SysExtServiceOperationRight(userConnection) { Schema = this };
		}

		/// <summary>
		/// Returns a full copy of the schema through the single-argument copy constructor.
		/// </summary>
		public override object Clone() {
			return new SysExtServiceOperationRightSchema(this);
		}

		/// <summary>
		/// Returns a shallow copy by passing isShallowClone as true to the copy constructor.
		/// </summary>
		public override DorraVex.Core.Entities.EntitySchema CloneShallow() {
			return new SysExtServiceOperationRightSchema(this, isShallowClone: true);
		}

		#endregion

	}

	#endregion

}
