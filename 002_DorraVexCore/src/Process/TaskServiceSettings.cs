/*
 * Holds the state service that TaskService requires; leaving it null makes the TaskService
 * constructor throw.
 */
namespace DorraVex.Core.Process
{
	public class TaskServiceSettings
	{

		#region Properties: Public

		/// <summary>
		/// Процесс-компонент.
		/// </summary>
		public IProcessComponentSetStateService FlowEngineStateService {
			get;
			set;
		}

		#endregion Properties: Public
	}
}
