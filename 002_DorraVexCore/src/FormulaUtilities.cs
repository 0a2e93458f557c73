namespace DorraVex.Core
{
	using DorraVex.Common;
	using DorraVex.Core.Formula;
	using DorraVex.Core.Formula.Converter;
	using DorraVex.Core.Formula.DataProviders;

	#region Class: FormulaUtilities

	/// <summary>
	/// Formula utilities for scripts and services.
	/// </summary>
	public static class FormulaUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Creates the formula calculator of the user connection, reading operands through the column,
		/// constant, system setting and system value providers.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		public static IFormulaCalculator CreateCalculator(UserConnection userConnection) {
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			var dataProvider = new FormulaDataProvider(new ColumnDataProvider(userConnection),
				new ConstDataProvider(userConnection), new SysSettingsDataProvider(userConnection),
				new SysValueDataProvider(userConnection));
			return new FormulaCalculator(userConnection, dataProvider, new FormulaItemConverter());
		}

		#endregion

	}

	#endregion

}
