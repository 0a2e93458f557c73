/*
 * Tracks a parameter value and its change state, moving it to Modified or Created only when a new
 * value differs from the stored one.
 */
using System.ComponentModel;

namespace DorraVex.Core.Process
{
	#region Class: ParameterValue

	internal class ParameterValue : ValueChangeTracker<object, ParameterChangeState>
	{
		#region Properties: Private

		private object _value;

		#endregion

		#region Properties: Internal

		internal override object Value {
			get => _value;
			set {
				// The first assignment to a value that was never loaded always counts as a
				// modification, whatever the value.
				if (State == ParameterChangeState.NotLoaded) {
					_value = value;
					State = ParameterChangeState.Modified;
					return;
				}

				if (!IsChanged(value)) {
					return;
				}
				// A loaded or already modified value becomes Modified; any other state, such as
				// Created, becomes Created.
				State = State == ParameterChangeState.Loaded || State == ParameterChangeState.Modified
					? ParameterChangeState.Modified
					: ParameterChangeState.Created;
				_value = value;
			}
		}

		#endregion

		#region Methods: Private

		private bool IsChanged(object newValue) {
			// Nulls, strings and value types are compared with Equals, so setting 5 over 5 is
			// ignored; other objects count as changed unless they implement IChangeTracking and
			// report no changes.
			if (_value == null || newValue == null || newValue is string || newValue.GetType().IsValueType) {
				return !Equals(_value, newValue);
			}
			IChangeTracking newTracking = newValue as IChangeTracking;
			return newTracking == null || newTracking.IsChanged;
		}

		#endregion

		#region Methods: Public

		public bool GetIsValueDefined() {
			return State == ParameterChangeState.Loaded || State == ParameterChangeState.Created
				|| State == ParameterChangeState.Modified;
		}

		#endregion
	}
	#endregion
}
