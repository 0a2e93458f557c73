namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections.ObjectModel;

	#region Class: EntitySchemaColumnReferenceSchemaCollection

	/// <summary>
	/// Schemas that a lookup column may refer to.
	/// </summary>
	[Obsolete("7.14.0 | Class is not in use and will be removed in upcoming releases")]
	public class EntitySchemaColumnReferenceSchemaCollection : Collection<EntitySchema>
	{
	}

	#endregion

}
