namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: NoRuntimeAttribute

	/// <summary>
	/// Marks a schema class that serves the metadata only and is not used by the running application.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class NoRuntimeAttribute : Attribute
	{
	}

	#endregion

}
