/*
 * Evaluates a formula given either as a FormulaItem tree or as a JSON string, which the injected
 * converter first turns into a FormulaItem. Each Calculate call runs two steps in a fixed order.
 * First a registrar walks the item and registers its operands with the data provider. Then an
 * interpreter evaluates the same item against that provider and the user connection. Configure may
 * be called beforehand to apply a provider config, and the one provider instance is shared by
 * every calculation this calculator runs.
 */
namespace DorraVex.Core.Formula
{
    using DorraVex.Common;
    using DorraVex.Core.Formula.Converter;
    using DorraVex.Core.Formula.DataProviders.DataProviderConfigs;
    using DorraVex.Core.Formula.DataProviders.Interfaces;
    using DorraVex.Core.Formula.Models;

    internal class FormulaCalculator : IFormulaCalculator
    {
        #region Fields

        private readonly UserConnection _userConnection;
        private readonly IFormulaDataProvider _dataProvider;
        private readonly FormulaItemConverter _formulaItemConverter;

        #endregion

        #region Life Cycle

        internal FormulaCalculator(
            UserConnection userConnection,
            IFormulaDataProvider dataProvider,
            FormulaItemConverter formulaItemConverter)
        {
            _dataProvider = dataProvider;
            _userConnection = userConnection;
            _formulaItemConverter = formulaItemConverter;
        }

        #endregion

        #region Private Methods

        private FormulaItem DeserializeFormula(string formula)
        {
            return _formulaItemConverter.Deserialize(formula);
        }

        /// <summary>
        /// A new registrar and a new interpreter are built on every call, so the data provider is
        /// the only object that carries state between the two steps and between calls.
        /// </summary>
        private void RegisterFormulaOperands(FormulaItem formulaItem)
        {
            var registrar = new FormulaOperandRegistrar(formulaItem, _dataProvider);
            registrar.RegisterOperands();
        }

        private object InterpretFormula(FormulaItem formulaItem)
        {
            var interpreter = new FormulaInterpreter(_userConnection, formulaItem, _dataProvider);
            return interpreter.Interpret();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A null config leaves the provider unchanged, and returning this lets Configure be
        /// chained straight into Calculate.
        /// </summary>
        public IFormulaCalculator Configure(IDataProviderConfig config)
        {
            if (config != null)
                _dataProvider.Configure(config);
            return this;
        }


        public object Calculate(FormulaItem formulaItem)
        {
            ValidateUtilities.CheckArgumentNull(formulaItem, nameof(formulaItem));
            RegisterFormulaOperands(formulaItem);
            return InterpretFormula(formulaItem);
        }

        public object Calculate(string formulaJson)
        {
            // Null, empty or whitespace-only JSON is rejected before deserialization. After that
            // the steps are the same as in the FormulaItem overload.
            ValidateUtilities.CheckArgumentNullOrWhiteSpace(formulaJson, nameof(formulaJson));
            var formulaItem = DeserializeFormula(formulaJson);
            RegisterFormulaOperands(formulaItem);
            return InterpretFormula(formulaItem);
        }

        #endregion
    }
}
