namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: NoRuntimeTagAttribute

	/// <summary>
	/// Marks a schema class whose records carry no run-time tag.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class NoRuntimeTagAttribute : Attribute
	{
	}

	#endregion

}
