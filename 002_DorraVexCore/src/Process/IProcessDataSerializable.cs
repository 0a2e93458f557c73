namespace DorraVex.Core.Process
{
	using DorraVex.Common;

	/// <summary>
	/// Represents process data serializable object.
	/// </summary>
	public interface IProcessDataSerializable
	{		
		/// <summary>
		/// Reads properties data.
		/// </summary>
		void ReadPropertiesData(DataReader reader);

		/// <summary>
		/// Writes properties data.
		/// </summary>
		void WritePropertiesData(DataWriter writer, bool writeFlowElements = true);
    }
}
