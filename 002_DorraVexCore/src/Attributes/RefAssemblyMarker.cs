namespace DorraVex.Core.Attributes
{
	using System;

	#region Enum: RefAssemblyMarker

	/// <summary>
	/// Marks what a package reference assembly holds, so that the rebuild processes it for that.
	/// </summary>
	[Flags]
	public enum RefAssemblyMarker
	{
		/// <summary>
		/// Nothing is marked.
		/// </summary>
		None = 0,

		/// <summary>
		/// The assembly holds service routes.
		/// </summary>
		ServiceRoutes = 1,

		/// <summary>
		/// The assembly holds entity event listeners.
		/// </summary>
		EntityEvents = 2,

		/// <summary>
		/// The assembly holds dependency injection bindings.
		/// </summary>
		DIBindings = 4,

		/// <summary>
		/// The assembly holds all of the above.
		/// </summary>
		All = ServiceRoutes | EntityEvents | DIBindings
	}

	#endregion

}
