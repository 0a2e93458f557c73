/*
 * Supplies design-mode UId values from the value list schema manager, which is looked up by name
 * on the user connection, through the named data-get method.
 */
namespace DorraVex.Core
{
	using DorraVex.Common;

	/// <summary>
	/// Класс для предоставления списка UId данных менеджера схем справочников.
	/// </summary>
	public class ValueListSchemaManagerUIdValuesProvider : DesignModeManagerUIdValuesProvider
	{
		#region Properties: Public

		public override string DataGetMethod => "GetSchemaManagerDataProviderValues";

		#endregion

		#region Methods: Protected

		protected override IManager GetValuesManager(UserConnection userConnection, object sourceObject) {
			string valuesManagerName = "ValueListSchemaManager";
			return userConnection.GetSchemaManager(valuesManagerName);
		}
		#endregion
	}
}
