namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaValidationRule

	/// <summary>
	/// Базовый класс реализавующий интерфейс правила проверки инструментария разработки.
	/// </summary>
	internal abstract class ProcessSchemaValidationRule<TSchema> : IProcessSchemaValidationRule
		where TSchema : BaseProcessSchema
	{

		#region Constructors: Protected

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ProcessSchemaValidationRule{TSchema}"/>.
		/// </summary>
		/// <param name="schema">Схема процесса.</param>
		protected ProcessSchemaValidationRule(TSchema schema) {
			// Base class for validation rules tied to one process schema, which is fixed at
			// construction. Derived classes implement Validate.
			Schema = schema;
		}

		#endregion

		#region Properties: Protected

		protected TSchema Schema { get; private set; }

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public abstract IProcessValidationResult Validate();

		#endregion

	}

	#endregion

}
