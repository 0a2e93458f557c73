/*
 * Builds the generator resource for an entity schema's back-reference source. The generated class
 * keeps the schema's name and derives from the schema's class in the manager namespace. For schema
 * Contact the source is named Contact.BackReferences.
 */
using System;
using DorraVex.Core.CodeGeneration;

namespace DorraVex.Core.Entities
{
	internal class EntityBackRefPropertiesGenerationHelper
	{
		internal const string EntityBackRefSourceCodePostfix = "BackReferences";

		internal static SchemaCodeGeneratorResource<EntitySchema> GetCodeGeneratorResource(EntitySchema entitySchema, Guid schemaId)
		{
			return new SchemaCodeGeneratorResource<EntitySchema>()
			{
				Item = entitySchema,
				Name = entitySchema.Name,
				ParentName = entitySchema.Name,
				ParentFullName = entitySchema.EntitySchemaManager.Namespace + "." + entitySchema.Name,
				SchemaId = schemaId,
				SourceName = entitySchema.Name + "." + EntityBackRefSourceCodePostfix
			};	
		}
	}
}
