namespace DorraVex.Core.Reminding
{
	using System;

	/// <summary>
	/// Ids of reminding sources. The sender stores AuthorId on the reminders it saves for their author.
	/// </summary>
	internal class RemindingSource
	{

		#region Properties : Public

		// The author of the reminding
		public static readonly Guid AuthorId = new Guid("E6D746E8-B28B-477D-A981-5C45849CBA4D");

		#endregion
	}
}
