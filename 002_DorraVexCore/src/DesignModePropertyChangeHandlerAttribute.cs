namespace DorraVex.Core
{
	using System;

	#region Class: DesignModePropertyChangeHandlerAttribute

	/// <summary>
	/// Описывает действие дизайнера над зависимыми свойствами, когда свойство получает одно из значений.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class DesignModePropertyChangeHandlerAttribute : Attribute
	{

		#region Properties: Public

		/// <summary>
		/// Имя обработчика.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Имя свойства, изменение которого обрабатывается.
		/// </summary>
		public string Property { get; set; }

		/// <summary>
		/// Значения свойства, при которых выполняется действие.
		/// </summary>
		public string Values { get; set; }

		/// <summary>
		/// Имена зависимых свойств.
		/// </summary>
		public string DependedProperties { get; set; }

		/// <summary>
		/// Действие.
		/// </summary>
		public DesignModePropertyChangeHandlerAction Action { get; set; }

		/// <summary>
		/// Значение действия.
		/// </summary>
		public object ActionValue { get; set; }

		#endregion

	}

	#endregion

}
