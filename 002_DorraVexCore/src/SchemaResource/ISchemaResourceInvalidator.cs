namespace DorraVex.Core.SchemaResource
{
	using System.Collections.Generic;

	/// <exclude />
	
	/// <summary>
	/// Represents a schema resource invalidator.
	/// </summary>
	internal interface ISchemaResourceInvalidator
	{

		#region Methods: Public

		/// <summary>
		/// Invalidates schema resources with specified names.
		/// </summary>
		/// <param name="schemaNames">Schema names.</param>
		void Invalidate(IEnumerable<string> schemaNames);

		/// <summary>
		/// Invalidates a schema resource.
		/// </summary>
		/// <param name="schema">A schema to be invalidated.</param>
		void InvalidateSchemaResources(Schema schema);

		#endregion

	}

}
