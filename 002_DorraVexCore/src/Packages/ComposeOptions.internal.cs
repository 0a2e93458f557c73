using System.Collections.Generic;
using System.Linq;
using DorraVex.Core.Store;

namespace DorraVex.Core.Packages
{
	#region Class: ComposeOptions

	/// <summary>
	/// Represents package compose ways.
	/// </summary>
	public class ComposeOptions
	{

		#region Properties: Internal

		/// <summary>
		/// Internal switch for ignoring local schema resource changes during compose.
		/// </summary>
		internal bool IgnoreSchemaResourcesLocalChanges { get; set; }

		#endregion

		#region Properties: Public

		/// <summary>
		/// Define should load packages before compose or not.
		/// </summary>
		public bool LoadBeforeCompose { get; set; }

		/// <summary>
		/// Skip the packages that had been modified in the target storage, by default. True, if need to overwrite.
		/// </summary>
		public bool OverwriteTargetStorageChanges { get; set; }

		/// <summary>
		/// Which packages should be composed. If null - compose all.
		/// </summary>
		public IList<string> PackageNames { get; set; }

		/// <summary>
		/// Remove packages which not exists in DB packages table. True, if need to remove.
		/// </summary>
		public bool MarkMissingPackagesAsDeleted { get; set; } = true;

		/// <summary>
		/// Mark conflicts where is possible.
		/// </summary>
		public bool MarkConflicts { get; set; } = GlobalAppSettings.AllowPackageElementsMove;

		/// <summary>
		/// Skip compose schema elements with this managers.
		/// </summary>
		public IEnumerable<string> SkippedSchemaManagerNames { get; set; } = Enumerable.Empty<string>();

		#endregion

	}

	#endregion

}
