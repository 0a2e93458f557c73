namespace DorraVex.Core.Entities
{
	using System;

	/// <summary>
	/// Class lable indicating that the class is DB View based
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class IsDBViewAttribute : Attribute {}

}
