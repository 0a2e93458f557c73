namespace DorraVex.Core
{
	using System;

	#region Class: DesignModeClassAttribute

	/// <summary>
	/// Описывает класс для дизайнера: ресурсы заголовков, способ применения и префиксы имен новых элементов.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
	public sealed class DesignModeClassAttribute : Attribute
	{

		#region Properties: Public

		/// <summary>
		/// Имя менеджера ресурсов заголовков.
		/// </summary>
		public string ResourceManager { get; set; }

		/// <summary>
		/// Способ применения класса при конструировании.
		/// </summary>
		public DesignModeUsageType UsageType { get; set; } = DesignModeUsageType.All;

		/// <summary>
		/// Признак замены ресурсов родительского класса своими.
		/// </summary>
		public bool OverrideResources { get; set; }

		/// <summary>
		/// Префикс имени нового элемента.
		/// </summary>
		public string DefNamePrefix { get; set; }

		/// <summary>
		/// Префикс заголовка нового элемента.
		/// </summary>
		public string DefCaptionPrefix { get; set; }

		#endregion

	}

	#endregion

}
