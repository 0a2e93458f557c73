namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SchemaModelClassAttribute

	/// <summary>
	/// Marks a schema class generated from a schema model.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class SchemaModelClassAttribute : Attribute
	{
	}

	#endregion

}
