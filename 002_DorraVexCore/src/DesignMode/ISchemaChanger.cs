namespace DorraVex.Core.DesignMode
{
	using System.IO;
	using DorraVex.Core.Configuration;

	#region Interface: ISchemaChanger

	/// <summary>
	/// Saves the schema record, its metadata and its extra properties.
	/// </summary>
	public interface ISchemaChanger : ISchemaTransaction
	{

		#region Methods: Public

		/// <summary>
		/// Saves the schema record.
		/// </summary>
		/// <param name="schema">Schema record.</param>
		void SaveItem(SysSchema schema);

		/// <summary>
		/// Saves the metadata stream of the schema.
		/// </summary>
		/// <param name="metaData">Metadata stream.</param>
		/// <param name="sysSchema">Schema record.</param>
		void SaveMetaData(Stream metaData, SysSchema sysSchema);

		/// <summary>
		/// Saves the extra properties of the schema.
		/// </summary>
		/// <param name="item">Schema manager item.</param>
		void SaveExtraProperties(ISchemaManagerItem item);

		#endregion

	}

	#endregion

}
