/*
 * Queue of process execution work: it is started, told of cancellation, filled from element,
 * gateway and iteration responses, and drained through TryDequeue.
 */
namespace DorraVex.Core.Process
{
	using DorraVex.Core.Process.FlowMessages;

	interface IProcessExecutionQueue
	{
		void Start();
		
		/// <summary>
		/// Обработать отмену исполнения процесса.
		/// </summary>
		void OnCancelRequested();
		
		void FillNextItems(ExecuteProcessElementResponse message);

		void FillNextItems(CheckGatewayConditionsResponse response);

		void FillNextItems(GetIterationsCountResponse response);
		
		bool TryDequeue(out object item);
	}
}
