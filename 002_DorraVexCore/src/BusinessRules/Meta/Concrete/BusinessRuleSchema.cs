namespace DorraVex.Core.BusinessRules.Meta.Concrete
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.BusinessRules.Meta.Abstract;
	using DorraVex.Core.BusinessRules.Meta.Concrete.Conditions;

	#region Class: BusinessRuleSchema

	/// <summary>
	/// Бизнес-правило
	/// </summary>
	internal abstract class BusinessRuleSchema : Schema, ISchemaManagerSchema<BusinessRuleSchema>,
		Abstract.IBusinessRule<BaseBusinessRuleCondition, BaseBusinessRuleExecutable>
	{

		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса <see cref="BusinessRuleSchema"/>
		/// </summary>
		/// <param name="schemaManager">Менеджер схемы</param>
		public BusinessRuleSchema(ISchemaManager schemaManager) : base(schemaManager) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса <see cref="BusinessRuleSchema"/> на основе экземпляра
		/// с копированием свойств
		/// </summary>
		/// <param name="source">Экземпляр загруженной схемы</param>
		public BusinessRuleSchema(Schema source) : base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Менеджер схемы
		/// </summary>
		public abstract override IManager Manager { get; }

		/// <summary>
		/// Идентификатор родительской схемы (указывается для схем, предназначенных для переопределения свойств схемы,
		/// получаемой включением интерфейса <see cref="IInheritable" />)
		/// </summary>
		public abstract Guid ParentSchemaUId { get; set; }

		/// <summary>
		/// Родительская схема (указывается для схем, предназначенных для переопределения свойств схемы,
		/// получаемой включением интерфейса <see cref="IInheritable" />)
		/// </summary>
		public abstract BusinessRuleSchema ParentSchema { get; set; }

		/// <summary>
		/// Идентификатор схемы
		/// </summary>
		public abstract Guid EntitySchemaUId { get; }

		/// <summary>
		/// Тип применения
		/// </summary>
		public abstract BusinessRuleUsageType Type { get; }

		/// <summary>
		/// Триггер
		/// </summary>
		public abstract BaseBusinessRuleCondition Trigger { get; }

		/// <summary>
		/// Исполняемый объект
		/// </summary>
		public abstract BaseBusinessRuleExecutable Executable { get; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Создает копию объекта и его основных компонентов и возвращает новый объект ("deep copy")
		/// </summary>
		/// <returns>Новый объект</returns>
		public abstract override object Clone();

		/// <summary>
		/// Инициализирует свойство <see cref="ISchemaManagerSchema.CreatedInSchemaUId"/> для созданной схемы
		/// </summary>
		public abstract override void InitializeCreatedInSchemaUId();

		/// <summary>
		/// Инициализирует свойство <see cref="ISchemaManagerSchema.ModifiedInSchemaUId"/> для модифицируемой схемы
		/// </summary>
		public abstract override void InitializeModifiedInSchemaUId();

		/// <summary>
		/// Назначает родительскую схему
		/// </summary>
		/// <param name="parentSchema">Родительская схема</param>
		/// <returns>Результат назначения родительской схемы:
		/// TRUE - назначение прошло успешно; FALSE - назначение не требуется, поскольку уже выполнено ранее
		/// с переданным значением</returns>
		public abstract bool AssignParentSchema(BusinessRuleSchema parentSchema);

		#endregion

	}

	#endregion

}
