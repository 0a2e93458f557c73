namespace DorraVex.Core.Process
{
	#region Interface: IProcessStartTimerMetaDataSynchronizer

	/// <summary>
	/// Provides access to the process start timer metadata synchronizer.
	/// </summary>
	public interface IProcessStartTimerMetaDataSynchronizer
	{

		#region Methods: Public

		/// <summary>
		/// Saves data to metadata.
		/// </summary>
		/// <param name="item">Schema manager item.</param>
		/// <param name="instance">Process schema.</param>
		void SaveData(ISchemaManagerItem<ProcessSchema> item, ProcessSchema instance);

		/// <summary>
		/// Removes data from metadata.
		/// </summary>
		/// <param name="item">Schema manager item.</param>
		void RemoveData(ISchemaManagerItem<ProcessSchema> item);

		#endregion

	}

	#endregion
}
