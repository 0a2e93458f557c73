namespace DorraVex.Core.Entities
{
	using System;
	using DorraVex.Core.DB;

	#region Class: EntitySchemaQueryLoadingEventArgs

	/// <summary>
	/// Arguments of the event raised before the query of an entity schema query is run.
	/// </summary>
	public class EntitySchemaQueryLoadingEventArgs : EventArgs
	{

		#region Properties: Public

		/// <summary>
		/// Query to run; a handler may replace it.
		/// </summary>
		public Select SelectQuery { get; set; }

		#endregion

	}

	#endregion

}
