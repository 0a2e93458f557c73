namespace DorraVex.Core.Configuration
{
	#region Imports

	using System;

	#endregion

	/// <summary>
	/// System process listener.
	/// </summary>
	[Serializable]
	public class ProcessListener : BaseProcessListener
	{
		#region Properties: Public

		/// <summary>
		/// Process schema UId.
		/// </summary>
		public Guid ProcessSchemaUId {
			get;
			set;
		}

		/// <summary>
		/// Process data UId.
		/// </summary>
		public Guid SysProcessDataId {
			get;
			set;
		}

		/// <summary>
		/// There is an open DCM stage.
		/// </summary>
		public bool IsDcmWithUnchangedStageColumn {
			get;
			set;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// <inheritdoc cref="Object.ToString"/>
		/// </summary>
		public override string ToString() {
			// Prints one line of name='value' pairs. Id and RecordChangetype come from
			// BaseProcessListener, and the latter is labelled RecordChangeType.
			return String.Format("{0} Id='{1}' ProcessSchemaUId='{2}' ", nameof(ProcessListener), Id, ProcessSchemaUId)
					+ string.Format("SysProcessDataId='{0}' RecordChangeType='{1}' ", SysProcessDataId, RecordChangetype)
					+ string.Format("IsDcmWithUnchangedStageColumn='{0}'", IsDcmWithUnchangedStageColumn);
		}

		#endregion
	}
}
