namespace DorraVex.Core.BusinessRules.Meta.Concrete
{
	using DorraVex.Common;

	#region Class: BusinessRuleElementWrapper<TBaseBusinessRuleElement>

	/// <summary>
	/// Элемент бизнес-правила (обертка)
	/// </summary>
	/// <typeparam name="TBaseBusinessRuleElement">Базовый тип элемента бизнес-правила</typeparam>
	internal class BusinessRuleElementWrapper<TBaseBusinessRuleElement> : BaseBusinessRuleElement
			where TBaseBusinessRuleElement : BaseBusinessRuleElement
	{

		#region Constants: Private

		/// <summary>
		/// These names are the keys of the serialized form; renaming either breaks reading of
		/// metadata that was already saved.
		/// </summary>
		private const string TypePropertyName = "Type";
		private const string DataPropertyName = "Data";

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Создает объект, инициализированный из объекта-образца
		/// </summary>
		/// <param name="source">Объект-образец</param>
		protected BusinessRuleElementWrapper(BusinessRuleElementWrapper<TBaseBusinessRuleElement> source)
			: base(source) {
			// The inner element is cloned, so the copy never shares Data with its source. A null
			// Data throws here.
			Data = source.Data.Clone() as TBaseBusinessRuleElement;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает пустой объект
		/// </summary>
		public BusinessRuleElementWrapper() {}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Тип правила
		/// </summary>
		public BusinessRuleElementType Type {
			// Derived from the runtime type of Data, so it throws while Data is null.
			get { return BusinessRuleElementFactory.FindEnumTypeByType(Data.GetType()); }
		}

		/// <summary>
		/// Данные
		/// </summary>
		public TBaseBusinessRuleElement Data { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Применяет значения из указанного объекта чтения данных. Не рекомендуется применять напрямую
		/// </summary>
		/// <param name="reader">Объект чтения данных</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			// Type must be read before Data: the Type case creates the instance that the Data case
			// then fills, and a Data key met first hits a null Data.
			switch (reader.CurrentName) {
				case TypePropertyName:
					Data = BusinessRuleElementFactory.CreateBusinessRuleElement<TBaseBusinessRuleElement>(
						reader.GetEnumValue<BusinessRuleElementType>(), EntitySchema);
					break;
				case DataPropertyName:
					// ReadInto and ReadOut must stay paired, or the reader is left at the wrong
					// nesting level for the keys that follow.
					reader.ReadInto();
					Data.ReadMetaData(reader);
					reader.ReadOut();
					break;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Создает копию объекта и его основных компонентов и возвращает новый объект ("deep copy")
		/// </summary>
		/// <returns>Новый объект</returns>
		public override object Clone() {
			return new BusinessRuleElementWrapper<TBaseBusinessRuleElement>(this);
		}

		/// <summary>
		/// Записывает значения в указанный объект записи структурированных данных
		/// </summary>
		/// <param name="writer">Объект записи структурированных данных</param>
		public override void WriteMetaData(DataWriter writer) {
			// Type is written before the Data object, matching the order the reader needs.
			// UndefinedType is passed as the default value.
			writer.WriteValue(TypePropertyName, Type, BusinessRuleElementType.UndefinedType);
			writer.WriteStartObject(DataPropertyName);
			Data.WriteMetaData(writer);
			writer.WriteFinishObject();
		}

		#endregion

	}

	#endregion

}
