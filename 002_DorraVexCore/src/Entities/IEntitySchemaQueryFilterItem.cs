namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using DorraVex.Common;

	#region Interface: IEntitySchemaQueryFilterItem

	/// <summary>
	/// Item of the filters of an entity schema query: a filter or a group of filters.
	/// </summary>
	public interface IEntitySchemaQueryFilterItem : ICloneable
	{

		#region Properties: Public

		/// <summary>
		/// Name.
		/// </summary>
		string Name { get; set; }

		/// <summary>
		/// Whether the item is enabled.
		/// </summary>
		bool IsEnabled { get; set; }

		/// <summary>
		/// Entity schema query that the item belongs to.
		/// </summary>
		EntitySchemaQuery ParentQuery { get; set; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes the item to metadata.
		/// </summary>
		void WriteMetaData(DataWriter writer);

		/// <summary>
		/// Reads the item from metadata.
		/// </summary>
		void ReadMetaData(DataReader reader);

		/// <summary>
		/// Adds the expressions of the item that need joins.
		/// </summary>
		void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions);

		/// <summary>
		/// Returns the filters that the item holds, nested groups included.
		/// </summary>
		IEnumerable<EntitySchemaQueryFilter> GetFilterInstances();

		#endregion

	}

	#endregion

}
