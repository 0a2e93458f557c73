namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.Configuration;

	#region Interface: ISysEntityPrcStartEventsHelper

	/// <summary>
	/// Provides access to the sys entity prc start events helper.
	/// </summary>
	internal interface ISysEntityPrcStartEventsHelper
	{
		#region Properties : Public

		/// <summary>
		/// Event notifier collection.
		/// </summary>
		Dictionary<Guid, List<ProcessSchemaListener>> SysEntityPrcStartEvents { get; }

		#endregion

		#region Methods : Public

		/// <summary>
		/// Clears cache item.
		/// </summary>
		void ClearCache();

		#endregion
	}

	#endregion
}
