using System.Collections.Generic;
using System.Runtime.Serialization;
using DorraVex.Common;
using DorraVex.Core.Entities;

namespace DorraVex.Nui.ServiceModel.DataContract
{

	#region Class: Filters

	/// <summary>
	/// Filter of the records of an entity schema: a group of comparisons joined by one logical operation.
	/// </summary>
	[DataContract]
	public class Filters
	{

		#region Properties: Public

		/// <summary>
		/// Name of the entity schema whose records are filtered.
		/// </summary>
		[DataMember(Name = "rootSchemaName")]
		public string RootSchemaName { get; set; }

		/// <summary>
		/// Operation that joins the items.
		/// </summary>
		[DataMember(Name = "logicalOperation")]
		public LogicalOperationStrict LogicalOperation { get; set; }

		/// <summary>
		/// Comparisons of the group.
		/// </summary>
		[DataMember(Name = "items")]
		public List<Filter> Items { get; set; } = new List<Filter>();

		#endregion

	}

	#endregion

	#region Class: Filter

	/// <summary>
	/// Comparison of the column at a path with a value, or with the value of a process parameter.
	/// </summary>
	[DataContract]
	public class Filter
	{

		#region Properties: Public

		/// <summary>
		/// Path of the compared column.
		/// </summary>
		[DataMember(Name = "columnPath")]
		public string ColumnPath { get; set; }

		/// <summary>
		/// Type of the comparison.
		/// </summary>
		[DataMember(Name = "comparisonType")]
		public FilterComparisonType ComparisonType { get; set; }

		/// <summary>
		/// Value the column is compared with.
		/// </summary>
		[DataMember(Name = "value")]
		public object Value { get; set; }

		/// <summary>
		/// Name of the process parameter whose value the column is compared with, instead of <see cref="Value"/>.
		/// </summary>
		[DataMember(Name = "parameterName")]
		public string ParameterName { get; set; }

		#endregion

	}

	#endregion

}
