/*
 * Captures the Id and UId column values of every entity in an EntityCollection into two parallel
 * arrays sized to the collection, so index i in Ids and UIds always belongs to the same entity.
 */
using System;

namespace DorraVex.Core
{
	using DorraVex.Core.Entities;
	using Common;

	/// <exclude/>
	public class HierarchySchemaInfo
	{

		#region Constructors: Public

		public HierarchySchemaInfo(EntityCollection schemas)
		{
			ValidateUtilities.CheckArgumentNull(schemas, "schemas");
			var schemaCount = schemas.Count;
			_ids = new Guid[schemaCount];
			_uids = new Guid[schemaCount];
			InitializeHierarchySchemaInfo(_ids, _uids, schemas);
		}

		#endregion

		#region Fields: Private

		private readonly Guid[] _ids;

		private readonly Guid[] _uids;

		#endregion

		#region Properties: Public

		public Guid[] Ids
		{
			get
			{
				return _ids;
			}
		}

		public Guid[] UIds
		{
			get
			{
				return _uids;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Fills from the end backwards: with three entities, the first one enumerated lands at
		/// index 2 and the last at index 0, so both arrays hold the collection in reverse order.
		/// </summary>
		private void InitializeHierarchySchemaInfo(Guid[] schemaIds, Guid[] schemaUIds, EntityCollection schemas)
		{
			var schemasCount = schemas.Count;
			foreach (Entity schemaEntity in schemas) {
				schemasCount--;
				var id = schemaEntity.GetTypedColumnValue<Guid>("Id");
				var uid = schemaEntity.GetTypedColumnValue<Guid>("UId");
				schemaIds[schemasCount] = id;
				schemaUIds[schemasCount] = uid;
			}
		}

		#endregion
	}
}
