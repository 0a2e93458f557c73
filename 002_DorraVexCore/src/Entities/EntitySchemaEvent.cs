namespace DorraVex.Core.Entities
{
	/// <summary>
	/// Entity schema event class.
	/// </summary>
	public class EntitySchemaEvent
	{
		#region Properties: Public

		/// <summary>
		/// Determines whether event assotiated with the process event handler.
		/// </summary>
		public bool IsProcessEventHandler { get; set; }

		#endregion
	}
}
