/*
 * Saves or removes stored data for a given process schema.
 */
namespace DorraVex.Core.Process
{
	public interface IProcessMetaDataSynchronizer
	{
		void SaveData(ProcessSchema process);

		void RemoveData(ProcessSchema process);
	}
}
