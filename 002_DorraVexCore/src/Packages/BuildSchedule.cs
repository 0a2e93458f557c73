namespace DorraVex.Core.Packages
{
	using System.Collections.Generic;

	#region Class: BuildSchedule

	/// <summary>
	/// Order in which the items are built: the items of a step depend only on the items of the steps before it.
	/// </summary>
	/// <typeparam name="T">Type of the items.</typeparam>
	public class BuildSchedule<T> where T : IBuildItem
	{

		#region Properties: Public

		/// <summary>
		/// Build steps, in the order of the build.
		/// </summary>
		public IList<IList<T>> BuildSteps { get; } = new List<IList<T>>();

		/// <summary>
		/// Names of the items built before that are no longer part of the build.
		/// </summary>
		public ICollection<string> ObsoleteItemsNames { get; } = new List<string>();

		#endregion

	}

	#endregion

}
