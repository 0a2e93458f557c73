/*
 * Declares a metadata item identified by UId and name. It records the schemas and package it was
 * created or modified in, and its parent schema.
 */
namespace DorraVex.Core
{
	using System;

	public interface IMetaItem
	{

		Guid UId { get; set; }
		string Name { get; set; }
		Guid CreatedInSchemaUId { get; set; }
		Guid ModifiedInSchemaUId { get; set; }
		IMetaSchema ParentMetaSchema { get; set; }
		Guid CreatedInPackageId { get; set; }
		bool IsDeserializedFromMetaData { get; }
		string NamePrefix { get; }

		/// <summary>
		/// HandleNameChanging receives the previous name as its argument.
		/// </summary>
		void HandleNameChanging(string oldName);
	}
}
