/*
 * Holds one column's stored value and its display text, keyed by the schema column's UId.
 */
namespace DorraVex.Core.Packages
{
	using System;

	internal class PackageDataColumnValue
	{
		#region Properties: Public

		public Guid SchemaColumnUId { get; set; }

		public string Value { get; set; }

		public string DisplayValue { get; set; }

		#endregion
	}
}
