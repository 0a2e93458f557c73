namespace DorraVex.Core.Entities
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#region Class: EntitySchemaIndex

	/// <summary>
	/// Index of an entity schema.
	/// </summary>
	public class EntitySchemaIndex : MetaItem
	{

		#region Constants: Private

		private const string IsAutoNamePropertyName = "X1";
		private const string IsClusteredPropertyName = "X2";
		private const string IsUniquePropertyName = "X3";
		private const string ColumnsPropertyName = "X4";

		#endregion

		#region Fields: Private

		private EntitySchemaIndexColumnCollection _columns;

		#endregion

		#region Constructors: Public

		public EntitySchemaIndex() {
		}

		/// <summary>
		/// Copies the index; the columns are cloned.
		/// </summary>
		public EntitySchemaIndex(EntitySchemaIndex source) : base(source) {
			IsAutoName = source.IsAutoName;
			IsClustered = source.IsClustered;
			IsUnique = source.IsUnique;
			_columns = new EntitySchemaIndexColumnCollection(source.Columns) {
				ParentMetaSchema = ParentMetaSchema as MetaSchema
			};
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Unique identifier of the index; the structure keeps it in the index meta properties.
		/// </summary>
		[DBMetaTypeProperty(DBMetaInfoItemType.Index, typeof(GuidDBMetaTypeConverter))]
		public override Guid UId {
			get { return base.UId; }
			set { base.UId = value; }
		}

		/// <summary>
		/// Whether the name of the index is made from the schema name.
		/// </summary>
		public bool IsAutoName { get; set; }

		/// <summary>
		/// Whether the index is clustered.
		/// </summary>
		public bool IsClustered { get; set; }

		/// <summary>
		/// Whether the index is unique.
		/// </summary>
		public bool IsUnique { get; set; }

		/// <summary>
		/// Columns of the index.
		/// </summary>
		public EntitySchemaIndexColumnCollection Columns {
			get {
				return _columns ?? (_columns = new EntitySchemaIndexColumnCollection {
					ParentMetaSchema = ParentMetaSchema as MetaSchema
				});
			}
		}

		/// <summary>
		/// Schema of the index; setting it sets it to the columns of the index.
		/// </summary>
		public override IMetaSchema ParentMetaSchema {
			get { return base.ParentMetaSchema; }
			set {
				base.ParentMetaSchema = value;
				if (_columns != null) {
					_columns.ParentMetaSchema = value as MetaSchema;
				}
			}
		}

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case IsAutoNamePropertyName:
					IsAutoName = reader.GetBoolValue();
					break;
				case IsClusteredPropertyName:
					IsClustered = reader.GetBoolValue();
					break;
				case IsUniquePropertyName:
					IsUnique = reader.GetBoolValue();
					break;
				case ColumnsPropertyName:
					reader.ReadInto();
					Columns.ReadMetaData(reader);
					reader.ReadOut();
					break;
			}
		}

		#endregion

		#region Methods: Public

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(IsAutoNamePropertyName, IsAutoName, false);
			writer.WriteValue(IsClusteredPropertyName, IsClustered, false);
			writer.WriteValue(IsUniquePropertyName, IsUnique, false);
			writer.WriteStartCollection(ColumnsPropertyName);
			Columns.WriteMetaData(writer);
			writer.WriteFinishCollection();
		}

		public override object Clone() {
			return new EntitySchemaIndex(this);
		}

		#endregion

	}

	#endregion

}
