using System;
using System.Collections.Generic;
using DorraVex.Common.Json;

namespace DorraVex.Core.Entities
{
	[Serializable]
	public class EntitySchemaProcessData
	{
		public Guid SchemaUId { get; set; }
		public Guid ParentSchemaUId { get; set; }
		public int SchemaNameUniqueIndex { get; set; }

		public Dictionary<Guid, string> ParentSchemaColumnMetaPath { get; set; }

		///<summary>
		/// Converts the given <see cref="EntitySchemaProcessData"/> object to a list of serialized JSON strings:
		/// the object itself, followed by each key of its <see cref="ParentSchemaColumnMetaPath"/> collection.
		///</summary>
		public List<string> ConvertToList(EntitySchemaProcessData processData)
		{
			// The serialized object comes first and its column-path keys follow in dictionary
			// enumeration order; a null ParentSchemaColumnMetaPath throws here, and the instance
			// this is called on is not used.
			var list = new List<string>() { Json.Serialize(processData) };
			foreach (var item in processData.ParentSchemaColumnMetaPath) {
				list.Add(Json.Serialize(item.Key));
			}
			return list;
		}
	}
}
