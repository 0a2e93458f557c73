/*
 * Single entry point for operand values, routing each operand by its runtime type to one of four
 * providers. AddOperand and Configure reach only the column provider, and only when it implements
 * the accumulation or configuration interface. In every other case, and for every other operand
 * kind, they do nothing.
 */
using DorraVex.Core.Formula.DataProviders.DataProviderConfigs;
using DorraVex.Core.Formula.DataProviders.Interfaces;
using DorraVex.Core.Formula.Models.Operands;
using System;

namespace DorraVex.Core.Formula.DataProviders {
	#region Class: FormulaDataProvider

	internal class FormulaDataProvider : IFormulaDataProvider {

		#region Fields: Private

		private readonly IDataProvider<ColumnOperandFormulaItem> _columnDataProvider;
		private readonly IDataProvider<ConstOperandFormulaItem> _constDataProvider;
		private readonly IDataProvider<SysSettingsOperandFormulaItem> _sysSettingsDataProvider;
		private readonly IDataProvider<SysValueOperandFormulaItem> _sysValueDataProvider;

		#endregion

		#region Constructors: Public

		public FormulaDataProvider(IDataProvider<ColumnOperandFormulaItem> columnDataProvider,
			IDataProvider<ConstOperandFormulaItem> constDataProvider,
			IDataProvider<SysSettingsOperandFormulaItem> sysSettingsDataProvider,
			IDataProvider<SysValueOperandFormulaItem> sysValueDataProvider) {
			_columnDataProvider = columnDataProvider;
			_constDataProvider = constDataProvider;
			_sysSettingsDataProvider = sysSettingsDataProvider;
			_sysValueDataProvider = sysValueDataProvider;
		}

		#endregion

		#region Methods: Public
		public void AddOperand(OperandFormulaItem operand) {
			// Constant, system setting and system value operands need no preparation, so they are
			// skipped here.
			if (operand is ColumnOperandFormulaItem columnOperand && 
				_columnDataProvider is IAccumulationDataProvider<ColumnOperandFormulaItem> accumulationProvider) {
				accumulationProvider.AddOperand(columnOperand);
			}
		}

		public void Configure(IDataProviderConfig config) {
			if (config is ColumnDataProviderConfig columnDataProviderConfig &&
					_columnDataProvider is IConfigurableDataProvider<ColumnDataProviderConfig> configurableColumnDataProvider) {
				configurableColumnDataProvider.Configure(columnDataProviderConfig);
			}
		}

		public object GetValue(OperandFormulaItem operand) {
			switch (operand) {
				case ColumnOperandFormulaItem columnOperand:
					return _columnDataProvider.GetValue(columnOperand);
				case ConstOperandFormulaItem constOperand:
					return _constDataProvider.GetValue(constOperand);
				case SysSettingsOperandFormulaItem sysSettingsOperand:
					return _sysSettingsDataProvider.GetValue(sysSettingsOperand);
				case SysValueOperandFormulaItem sysValueOperand:
					return _sysValueDataProvider.GetValue(sysValueOperand);
				// A null operand reaches this branch as well, because type patterns never match
				// null.
				default:
					throw new NotSupportedException();
			}
		}

		#endregion
	}

	#endregion

}
