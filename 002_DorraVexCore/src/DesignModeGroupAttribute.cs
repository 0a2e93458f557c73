namespace DorraVex.Core
{
	using System;

	#region Class: DesignModeGroupAttribute

	/// <summary>
	/// Описывает группу свойств класса в дизайнере.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = true)]
	public sealed class DesignModeGroupAttribute : Attribute
	{

		#region Properties: Public

		/// <summary>
		/// Имя группы.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Позиция группы.
		/// </summary>
		public int Position { get; set; }

		#endregion

	}

	#endregion

}
