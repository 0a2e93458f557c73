namespace DorraVex.Core.DesignMode
{
	using System.IO;

	#region Interface: ISchemaContentReader

	/// <summary>
	/// Reads the content parts of a schema.
	/// </summary>
	public interface ISchemaContentReader
	{

		#region Methods: Public

		/// <summary>
		/// Reads the dependencies of the item into the collection. Returns true when any were read.
		/// </summary>
		/// <param name="item">Schema manager item.</param>
		/// <param name="dependencies">Collection that receives the dependencies.</param>
		bool ReadDependencies(MetaItem item, ClientUnitSchemaDependencyCollection dependencies);

		/// <summary>
		/// Reads the JavaScript part of the schema, or returns null when there is none.
		/// </summary>
		/// <param name="schema">Schema descriptor.</param>
		Stream ReadJs(ItemDescriptor schema);

		/// <summary>
		/// Reads the LESS part of the schema, or returns null when there is none.
		/// </summary>
		/// <param name="schema">Schema descriptor.</param>
		Stream ReadLess(ItemDescriptor schema);

		/// <summary>
		/// Reads the C# part of the schema, or returns null when there is none.
		/// </summary>
		/// <param name="schema">Schema descriptor.</param>
		Stream ReadCs(ItemDescriptor schema);

		#endregion

	}

	#endregion

}
