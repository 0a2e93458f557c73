namespace DorraVex.Core.Entities
{

	#region Delegate: EntitySchemaQueryLoadingEventHandler

	/// <summary>
	/// Handler of the event raised before the query of an entity schema query is run.
	/// </summary>
	public delegate void EntitySchemaQueryLoadingEventHandler(object sender, EntitySchemaQueryLoadingEventArgs e);

	#endregion

}
