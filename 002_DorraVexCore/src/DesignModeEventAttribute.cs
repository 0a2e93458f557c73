namespace DorraVex.Core
{
	using System;

	#region Class: DesignModeEventAttribute

	/// <summary>
	/// Описывает событие класса для дизайнера.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Event,
		AllowMultiple = true, Inherited = true)]
	public sealed class DesignModeEventAttribute : Attribute
	{

		#region Properties: Public

		/// <summary>
		/// Имя события.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Имя события в метаданных.
		/// </summary>
		public string MetaPropertyName { get; set; }

		/// <summary>
		/// Имя группы.
		/// </summary>
		public string Group { get; set; }

		/// <summary>
		/// Позиция в группе.
		/// </summary>
		public int Position { get; set; }

		/// <summary>
		/// Способ применения события при конструировании.
		/// </summary>
		public DesignModeUsageType UsageType { get; set; } = DesignModeUsageType.General;

		#endregion

	}

	#endregion

}
