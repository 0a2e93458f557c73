/*
 * Declares helpers for user properties on schema items. They read all properties for a manager and
 * workspace, keyed by item UId and then by property name. They also read, set and remove
 * properties on a single item.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;

	public interface ISysUserPropertyHelper
	{
		Dictionary<Guid, Dictionary<string, string>> GetProperties(string managerName, Guid workspaceId);
		Dictionary<string, string> GetProperties(ISchemaManagerItem managerItem);
		string GetProperty(ISchemaManagerItem managerItem, string propertyName);
		/// <summary>
		/// SetProperties invalidates by default, and SetProperty offers an explicit invalidate
		/// flag.
		/// </summary>
		void SetProperties(ISchemaManagerItem item, Dictionary<string, string> properties, bool invalidate = true);

		void SetProperty(ISchemaManagerItem managerItem, string propertyName, string propertyValue,
			bool invalidate);

		/// <summary>
		/// This overload omits the invalidate flag, so its value is left to the implementation.
		/// </summary>
		void SetProperty(ISchemaManagerItem managerItem, string propertyName, string propertyValue);
		void RemoveProperty(ISchemaManagerItem managerItem, string propertyName);
	}
}
