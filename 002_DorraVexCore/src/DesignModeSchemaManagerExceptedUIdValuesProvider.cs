namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;

	#region Class: DesignModeSchemaManagerExceptedUIdValuesProvider

	/// <summary>
	/// Поставщик идентификаторов схем менеджера схем, кроме схемы, свойство которой редактируется.
	/// </summary>
	public abstract class DesignModeSchemaManagerExceptedUIdValuesProvider : DesignModeManagerUIdValuesProvider
	{

		#region Constants: Protected

		/// <summary>
		/// Name of the filter that holds the identifier to leave out.
		/// </summary>
		protected const string ExceptedUIdFilterName = "ExceptedUId";

		#endregion

		#region Methods: Public

		/// <summary>
		/// Adds the identifier of the edited schema to the filters so that it is left out.
		/// </summary>
		public override Dictionary<string, string> GetFilters(UserConnection userConnection, object sourceObject,
				string propertyName, Type valueType, string value) {
			Dictionary<string, string> filters = base.GetFilters(userConnection, sourceObject, propertyName,
				valueType, value);
			if (sourceObject is MetaItem metaItem) {
				filters[ExceptedUIdFilterName] = metaItem.UId.ToString();
			}
			return filters;
		}

		#endregion

	}

	#endregion

}
