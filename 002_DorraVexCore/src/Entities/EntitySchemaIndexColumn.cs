namespace DorraVex.Core.Entities
{
	using System;
	using DorraVex.Common;

	#region Class: EntitySchemaIndexColumn

	/// <summary>
	/// Column of an index of an entity schema.
	/// </summary>
	public class EntitySchemaIndexColumn : MetaItem
	{

		#region Constants: Private

		private const string ColumnUIdPropertyName = "Y1";
		private const string OrderDirectionPropertyName = "Y2";

		#endregion

		#region Fields: Private

		private EntitySchemaColumn _column;

		#endregion

		#region Constructors: Public

		public EntitySchemaIndexColumn() {
		}

		public EntitySchemaIndexColumn(EntitySchemaIndexColumn source) : base(source) {
			ColumnUId = source.ColumnUId;
			OrderDirection = source.OrderDirection;
			_column = source._column;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Unique identifier of the schema column.
		/// </summary>
		public Guid ColumnUId { get; set; }

		/// <summary>
		/// Schema column: the column of the schema of the index with <see cref="ColumnUId"/>,
		/// else the column given.
		/// </summary>
		public EntitySchemaColumn Column {
			get {
				if (ParentMetaSchema is EntitySchema schema && ColumnUId != Guid.Empty) {
					EntitySchemaColumn schemaColumn = schema.Columns.FindByUId(ColumnUId);
					if (schemaColumn != null) {
						return schemaColumn;
					}
				}
				return _column;
			}
			set {
				_column = value;
				ColumnUId = value?.UId ?? Guid.Empty;
			}
		}

		/// <summary>
		/// Sort direction of the column in the index.
		/// </summary>
		public OrderDirectionStrict OrderDirection { get; set; }

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case ColumnUIdPropertyName:
					ColumnUId = reader.GetGuidValue();
					break;
				case OrderDirectionPropertyName:
					OrderDirection = reader.GetEnumValue<OrderDirectionStrict>();
					break;
			}
		}

		#endregion

		#region Methods: Public

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(ColumnUIdPropertyName, ColumnUId, Guid.Empty);
			writer.WriteValue(OrderDirectionPropertyName, OrderDirection, OrderDirectionStrict.None);
		}

		public override object Clone() {
			return new EntitySchemaIndexColumn(this);
		}

		#endregion

	}

	#endregion

}
