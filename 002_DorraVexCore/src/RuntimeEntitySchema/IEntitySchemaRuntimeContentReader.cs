namespace DorraVex.Core.RuntimeEntitySchema
{
	using System;

	#region Interface: IEntitySchemaRuntimeContentReader

	/// <summary>
	/// Provides access to the entity schema runtime content reader.
	/// </summary>
	internal interface IEntitySchemaRuntimeContentReader
	{

		#region Methods: Public
		
		/// <summary>
		/// Reads entity schema runtime content.
		/// </summary>
		/// <param name="schemaName">Schema name.</param>
		/// <returns>Entity schema runtime content.</returns>
		string Read(string schemaName);

		/// <summary>
		/// Reads entity schema runtime content.
		/// </summary>
		/// <param name="schemaUId">Schema unique identifier.</param>
		/// <returns>Entity schema runtime content.</returns>
		string Read(Guid schemaUId);

		#endregion

	}

	#endregion
}
