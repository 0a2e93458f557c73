namespace DorraVex.Core.Packages
{
	using System.Collections.Generic;

	#region Interface: IBuildItem

	/// <summary>
	/// Item of a build schedule.
	/// </summary>
	public interface IBuildItem
	{

		/// <summary>
		/// Name of the item.
		/// </summary>
		string ItemName { get; }

		/// <summary>
		/// Hash of the content of the item.
		/// </summary>
		string Hash { get; }

		/// <summary>
		/// Items that must be built before this one.
		/// </summary>
		IEnumerable<IBuildItem> DependsOn { get; }

		/// <summary>
		/// Whether the item must be built.
		/// </summary>
		bool NeedBuild { get; set; }

	}

	#endregion

}
