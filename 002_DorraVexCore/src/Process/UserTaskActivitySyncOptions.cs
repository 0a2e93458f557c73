/*
 * Options for synchronizing a user task activity entity.
 */
namespace DorraVex.Core.Process
{
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	public class UserTaskActivitySyncOptions
	{
		public DorraVex.Core.Entities.Entity Activity
		{
			get;
			set;
		}

		public bool RemoveListener
		{
			get;
			set;
		}

		/// <summary>
		/// Until assigned, each read returns the current global feature flag; after any assignment,
		/// the stored value is returned instead.
		/// </summary>
		public bool UseEntityComplete
		{
			get => _useEntityComplete.ValueOr(GlobalAppSettings.FeatureCompleteTechnicalActivitiesUsingEntity);
			set => _useEntityComplete = Option<bool>.Some(value);
		}

		public bool SynchronizeParameterValues {
			get;
			set;
		} = true;

		private Option<bool> _useEntityComplete = Option<bool>.None;
	}
}
