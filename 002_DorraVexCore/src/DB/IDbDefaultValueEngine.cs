namespace DorraVex.Core.DB
{
	using DorraVex.Core.Entities;

	#region Interface: IDbDefaultValueEngine

	/// <summary>
	/// Database engine that gives the default values of the columns.
	/// </summary>
	public interface IDbDefaultValueEngine
	{

		/// <summary>
		/// Returns the default value of the column in the form of the given database default value.
		/// </summary>
		string GetColumnDefValue(EntitySchemaColumn entitySchemaColumn, string dbDefValue);

	}

	#endregion

}
