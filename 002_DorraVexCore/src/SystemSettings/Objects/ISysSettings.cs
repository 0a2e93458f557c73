/*
 * Cloneable, read-only description of a system setting, plus a Fetch method that takes a code and
 * returns a boolean.
 */
namespace DorraVex.Core.SystemSettings.Objects
{
	using System;

	public interface ISysSettings : ICloneable
	{
		#region Properties: Public

		Guid Id { get; }

		string Name { get; }

		string ValueTypeName { get; }

		bool IsPersonal { get; }

		bool IsCacheable { get; }

		Guid ReferenceSchemaUId { get; }

		bool IsSSPAvailable { get; }

		string Code { get; }

		string Description { get; }

		#endregion

		bool Fetch(string code);
	}
}
