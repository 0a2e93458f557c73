namespace DorraVex.Core
{
	using System;

	/// <summary>
	/// Indicates that <see cref="DataValueType"/> is base data value type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class IsBaseDBTypeAttribute : Attribute
	{
	}
}
