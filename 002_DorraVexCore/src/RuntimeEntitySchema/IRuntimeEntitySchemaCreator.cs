namespace DorraVex.Core.RuntimeEntitySchema
{
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	#region Interface: IRuntimeEntitySchemaCreator

	/// <summary>
	/// Provides access to the runtime entity schema creator.
	/// </summary>
	internal interface IRuntimeEntitySchemaCreator
	{

		#region Methods: Public

		/// <summary>
		/// Create runtime entity schema from writing schema.
		/// </summary>
		/// <param name="stream">Input stream.</param>
		/// <param name="entitySchemaManager">Entity schema manager.</param>
		/// <returns>Entity schema.</returns>
		EntitySchema Create(Stream stream, EntitySchemaManager entitySchemaManager);

		#endregion
	}

	#endregion
}
