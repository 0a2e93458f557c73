/*
 * Builds a PerformerAssignmentOptions object for one activity and stores it on that activity. The
 * parameterless Init replaces any options already there with values taken from the activity's
 * schema element. The command overload instead edits the current options in place, and creates
 * fresh ones only when the activity has none.
 */
namespace DorraVex.Core.Process
{
	using System;

	#region Class: AssignmentOptionsInitializer

	/// <summary>
	/// Sets the performer assignment options of a process activity: from its schema element, or from a command that
	/// changes the performer.
	/// </summary>
	internal class AssignmentOptionsInitializer : IAssignmentOptionsInitializer
	{

		#region Fields: Private

		private readonly ProcessActivity _activity;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates the initializer of the activity's options.
		/// </summary>
		public AssignmentOptionsInitializer(ProcessActivity activity) {
			_activity = activity;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void Init() {
			ProcessSchemaPerformerAssignmentOptions schemaOptions = _activity.ElementSchema?.PerformerAssignmentOptions;
			var options = new PerformerAssignmentOptions {
				AssignmentType = schemaOptions?.AssignmentType ?? AssignmentType.None
			};
			// schemaOptions cannot be null here, because a null schema gives AssignmentType None.
			// A role with an empty parameter id drops to the performer branch. If TryGetPerformer
			// finds nothing, PerformerId stays unset.
			if (options.AssignmentType == AssignmentType.Role && schemaOptions.RoleParameterUId != Guid.Empty) {
				options.GroupId = _activity.ReadParameterValue<Guid>(schemaOptions.RoleParameterUId);
				options.GroupType = UserTaskAssignmentGroupType.AdminUnitRole;
			} else if (_activity.TryGetPerformer(out Guid performerId)) {
				options.PerformerId = performerId;
			}
			_activity.PerformerAssignmentOptions = options;
		}

		/// <inheritdoc />
		public void Init(ChangeProcessElementPerformerCommand options) {
			PerformerAssignmentOptions assignmentOptions = _activity.PerformerAssignmentOptions
				?? new PerformerAssignmentOptions();
			// Clearing the group keeps an earlier role from lingering once a user is chosen.
			if (options.ContactId.HasValue) {
				assignmentOptions.AssignmentType = AssignmentType.User;
				assignmentOptions.PerformerId = options.ContactId.Value;
				assignmentOptions.GroupId = Guid.Empty;
				assignmentOptions.GroupType = UserTaskAssignmentGroupType.None;
			}
			// This runs after the user block, so a command carrying both ids ends as Role.
			// PerformerId still keeps the contact: ContactId A with AdminRoleId R gives Role,
			// GroupId R, PerformerId A. If neither id is set, the options are written back
			// unchanged.
			if (options.AdminRoleId.HasValue) {
				assignmentOptions.AssignmentType = AssignmentType.Role;
				assignmentOptions.GroupId = options.AdminRoleId.Value;
				assignmentOptions.GroupType = UserTaskAssignmentGroupType.AdminUnitRole;
			}
			_activity.PerformerAssignmentOptions = assignmentOptions;
		}

		#endregion

	}

	#endregion

}
