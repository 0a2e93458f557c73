namespace DorraVex.Core.DesignMode
{
	using System.IO;

	#region Interface: ISchemaContentSaver

	/// <summary>
	/// Saves the content parts of a schema.
	/// </summary>
	public interface ISchemaContentSaver
	{

		#region Methods: Public

		/// <summary>
		/// Saves the dependencies of the item.
		/// </summary>
		/// <param name="item">Schema manager item.</param>
		/// <param name="dependencies">Collection of dependencies.</param>
		void SaveDependencies(IManagerItem item, ClientUnitSchemaDependencyCollection dependencies);

		/// <summary>
		/// Saves the JavaScript part of the schema.
		/// </summary>
		/// <param name="schema">Schema descriptor.</param>
		/// <param name="content">Content stream.</param>
		void SaveJs(ItemDescriptor schema, Stream content);

		/// <summary>
		/// Saves the LESS part of the schema.
		/// </summary>
		/// <param name="schema">Schema descriptor.</param>
		/// <param name="content">Content stream.</param>
		void SaveLess(ItemDescriptor schema, Stream content);

		/// <summary>
		/// Saves the C# part of the schema.
		/// </summary>
		/// <param name="schema">Schema descriptor.</param>
		/// <param name="content">Content stream.</param>
		void SaveCs(ItemDescriptor schema, Stream content);

		#endregion

	}

	#endregion

}
