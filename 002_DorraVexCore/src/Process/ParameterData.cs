/*
 * Holds one process parameter's path, its tracked value and its tracked mapping info, and reports
 * whether either of them needs saving.
 */
using System.ComponentModel;

namespace DorraVex.Core.Process
{
	#region Class: ParameterData

	internal class ParameterData
	{
		#region Properties

		internal bool IsChanged => Value.State == ParameterChangeState.Modified
			|| Value.State == ParameterChangeState.Created || MapInfo.State == MapInfoChangeState.Modified;

		#endregion

		#region Properties: Internal

		internal string Path { get; set; }

		internal ParameterValue Value { get; set; } = new ParameterValue();

		internal ValueChangeTracker<ProcessParameterInfo, MapInfoChangeState> MapInfo { get; set; }
			= new ValueChangeTracker<ProcessParameterInfo, MapInfoChangeState>();

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Marks both as saved; a value implementing IChangeTracking also accepts its own changes,
		/// so assigning the same object again is not seen as a change by ParameterValue.
		/// </summary>
		internal void AcceptChanges() {
			Value.State = ParameterChangeState.Loaded;
			MapInfo.State = MapInfoChangeState.Unchanged;
			if (Value.Value is IChangeTracking changeTracking) {
				changeTracking.AcceptChanges();
			}
		}

		#endregion
	}
	#endregion
}
