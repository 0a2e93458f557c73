namespace DorraVex.Core.Process
{
	/// <summary>
	/// Shape types.
	/// </summary>
	public enum ProcessSchemaEditShapeType
	{
		/// <summary>
		/// Values follow the usual diagram shapes: Circle for events, Rhomb for gateways.
		/// </summary>
		Square,
		Circle,
		Rhomb,
		BendCorner,
		Cylinder
	}
}
