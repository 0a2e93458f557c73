namespace DorraVex.Core.Entities
{
	using System.Collections.Generic;

	#region Class: LookupColumnEntityDictionary

	/// <summary>
	/// Entities of the lookup columns of an entity, by column name.
	/// </summary>
	public class LookupColumnEntityDictionary : Dictionary<string, Entity>
	{

		#region Fields: Private

		private readonly UserConnection _userConnection;
		private readonly EntitySchema _schema;

		#endregion

		#region Constructors: Public

		public LookupColumnEntityDictionary(UserConnection userConnection, EntitySchema schema) {
			_userConnection = userConnection;
			_schema = schema;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the entity of the lookup column; creates an empty entity of the referenced schema
		/// on first call.
		/// </summary>
		public Entity GetEntity(string columnName) {
			if (TryGetValue(columnName, out Entity entity)) {
				return entity;
			}
			EntitySchemaColumn column = _schema.Columns.GetByName(columnName);
			entity = column.ReferenceSchema.CreateEntity(_userConnection);
			this[columnName] = entity;
			return entity;
		}

		#endregion

	}

	#endregion

}
