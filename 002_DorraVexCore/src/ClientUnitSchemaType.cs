namespace DorraVex.Core
{

	#region Enum: Public
	/// <summary>
	/// Тип клиентской единицы схемы.
	/// </summary>
	public enum ClientUnitSchemaType {

		/// <summary>
		/// Не указан.
		/// </summary>
		None,

		/// <summary>
		/// Модуль.
		/// </summary>
		Module,

		/// <summary>
		/// Схема модели представления для страницы записи.
		/// </summary>
		EditViewModelSchema,

		/// <summary>
		/// Схема модели представления для реестра.
		/// </summary>
		ModuleViewModelSchema,

		/// <summary>
		/// Схема модели представления для детали.
		/// </summary>
		DetailViewModelSchema,

		/// <summary>
		/// Схема модели представления для реестра детали.
		/// </summary>
		GridDetailViewModelSchema,

		/// <summary>
		/// Схема модели представления для страницы записи детали.
		/// </summary>
		EditControlsDetailViewModelSchema,

		/// <summary>
		/// Схема модуля юнит-теста.
		/// </summary>
		UnitTestModule,

		/// <summary>
		/// Схема модели представления реестра для детали с возможностью редактирования записей.
		/// </summary>
		GridEditDetailViewModelSchema,

		/// <summary>
		/// Схема для Angular.
		/// </summary>
		AngularSchema
	}
	#endregion

}
