namespace DorraVex.Core.Entities
{
	using System;

	#region Class: DCTAttribute

	/// <summary>
	/// Marks an entity schema query function class whose value depends on the current date, time
	/// or user.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class DCTAttribute : Attribute
	{
	}

	#endregion

}
