namespace DorraVex.Core.Entities {

	using System;

	/// <summary>
	/// Class lable indicating that the class is virtual 
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class IsVirtualAttribute : Attribute {}
}
