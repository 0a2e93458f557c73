namespace DorraVex.Core
{
	using System;

	#region Enum: Public

	/// <summary>
	/// Вид объекта.
	/// </summary>
	[Flags]
	public enum DesignModeItemKind {

		/// <summary>
		/// Тип.
		/// </summary>
		Class = 1,

		/// <summary>
		/// Свойство.
		/// </summary>
		Property = 2,

		/// <summary>
		/// Событие.
		/// </summary>
		Event = 4,

		/// <summary>
		/// Все.
		/// </summary>
		All = 7
	}
	#endregion

}
