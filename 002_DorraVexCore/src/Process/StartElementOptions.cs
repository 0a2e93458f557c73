/*
 * Start options aimed at one schema element; no parameter values are passed, so ParameterValues is
 * null.
 */
namespace DorraVex.Core.Process
{
	using System;
	
	/// <summary>
	/// Provides advanced start options.
	/// </summary>
	internal class StartElementOptions : StartProcessOptions
	{
		#region Constructors: Internal
		internal StartElementOptions(Guid elementUId, bool showExecutionPage) : base(showExecutionPage, null) {
			SchemaElementUId = elementUId;
		}

		#endregion

		#region Properties: Internal

		internal Guid SchemaElementUId { get; }

		#endregion
	}
}
