namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Allows you to extend the base implementation of the DorraVex.Core.Process.ProcessUserTasSchema business process scheme user task class.
	/// </summary>
	public class ProcessUserTaskSchemaExtension
	{
		/// <summary>
		/// Returns a <see cref="Dictionary{TKey,TValue}"/> object, where the key is the result parameter unique identifier and the value is its current value.
		/// </summary>
		/// <param name="userConnection">Current user connection.</param>
		/// <param name="userTask">Business process scheme user task object.</param>
		/// <returns>Returns a dictionary, where the key is the result parameter unique identifier and the value is its current value.</returns>
		public virtual Dictionary<Guid, string> GetResultParameterAllValues(UserConnection userConnection,
				ProcessSchemaUserTask userTask) {
			// A new, empty dictionary is returned on every call, so callers get no result
			// parameter values unless a subclass overrides this, and each caller may modify its
			// own instance without affecting others. Overrides should keep returning a dictionary
			// rather than null, since callers of the base version never receive null here.
			return new Dictionary<Guid, string>();
		}
		
		/// <summary>
		/// Synchronizes dynamic parameters of the target business process scheme user task 
		/// with dynamic parameters of the base business process scheme user task.
		/// </summary>
		/// <param name="userConnection">Current user connection.</param>
		/// <param name="target">Target business process scheme user task scheme.</param>
		public virtual void SynchronizeDynamicParameters(UserConnection userConnection, ProcessUserTaskSchema target) {
		}
		
		/// <summary>
		///  Synchronizes the value of the line process scheme user task parameters.
		///  The values of the <see cref="DorraVex.Core.Process.ProcessSchemaUserTask.SchemaUId"/> and <see cref="DorraVex.Core.Process.ProcessSchemaUserTask.ActivityName"/>
		///  properties can be synchronized by their ultimate values from other schema objects.
		/// </summary>
		/// <remarks>
		///  The <see cref="DorraVex.Core.Process.ProcessSchemaUserTask.ExecutionDataParameter"/> property is ignored.
		/// </remarks>
		public virtual void SynchronizeParameters(ProcessSchemaUserTask schemaElement) {
		}
	}
}
