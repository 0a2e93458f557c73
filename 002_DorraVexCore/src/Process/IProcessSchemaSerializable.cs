namespace DorraVex.Core.Process
{

	#region Interface: IProcessSchemaSerializable

	/// <summary>
	/// Provides access to the property to save in DB.
	/// </summary>
	public interface IProcessSchemaSerializable
	{

		#region Properties: Public

		/// <summary>
		/// Specifies that the element will be saved in DB.
		/// </summary>
		bool SerializeToDB { get; set; }

		#endregion
	}

	#endregion
}
