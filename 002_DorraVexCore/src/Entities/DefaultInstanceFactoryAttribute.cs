namespace DorraVex.Core.Entities
{
	using System;

	#region Class: DefaultInstanceFactoryAttribute

	/// <summary>
	/// Marks the constructor that creates an instance when no arguments are at hand, such as on
	/// deserialization.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor, Inherited = false)]
	public sealed class DefaultInstanceFactoryAttribute : Attribute
	{
	}

	#endregion

}
