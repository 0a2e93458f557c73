/*
 * Describes one entity change that a process element listens for: schema name, primary column name
 * and value, change type and element UId. The full constructor takes the names from the
 * EntitySchema, while the empty one leaves every property at its default for setting one by one.
 */
using System;
using DorraVex.Core.Entities;

namespace DorraVex.Core.Process
{
	internal class EntityProcessListenerData
	{
		public EntityProcessListenerData() { }

		public EntityProcessListenerData(EntitySchema entitySchema, Guid primaryColumnValue,
				EntityChangeType entityChangeType, Guid processElementUId) : this()  {
			SchemaName = entitySchema.Name;
			PrimaryColumnName = entitySchema.PrimaryColumn.Name;
			PrimaryColumnValue = primaryColumnValue;
			ChangeType = entityChangeType;
			ProcessElementUId = processElementUId;
		}

		public string SchemaName { get; set; }

		public string PrimaryColumnName { get; set; }

		public Guid PrimaryColumnValue { get; set; }

		public EntityChangeType ChangeType { get; set; }

		public Guid ProcessElementUId { get; set; }

		/// <summary>
		/// Not set by either constructor, so it stays false unless assigned.
		/// </summary>
		public bool IncludeElementUId { get; set; }
	}
}
