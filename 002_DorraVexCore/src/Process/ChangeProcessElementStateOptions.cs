namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Options for changing the process element state.
	/// </summary>
	internal class ChangeProcessElementStateOptions
	{

		/// <summary>
		/// ID of the element to be changed.
		/// </summary>
		public Guid ElementUId { get; set; }

		/// <summary>
		/// Instructions for changing the state.
		/// </summary>
		public List<object> StateChangeCommands { get; set; } = new List<object>();

	}

}
