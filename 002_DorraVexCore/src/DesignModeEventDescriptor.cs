namespace DorraVex.Core
{
	using System.Collections.ObjectModel;
	using DorraVex.Common;

	#region Class: DesignModeEventDescriptor

	/// <summary>
	/// Описание события класса для дизайнера.
	/// </summary>
	public class DesignModeEventDescriptor
	{

		#region Constructors: Public

		/// <summary>
		/// Создает описание события без аргументов.
		/// </summary>
		public DesignModeEventDescriptor() {
			Arguments = new Collection<DesignModeEventArgumentDescriptor>();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Атрибут, из которого собрано описание.
		/// </summary>
		public DesignModeEventAttribute Attribute { get; set; }

		/// <summary>
		/// Имя события.
		/// </summary>
		public string Name => Attribute?.Name;

		/// <summary>
		/// Имя события в метаданных.
		/// </summary>
		public string MetaPropertyName => Attribute?.MetaPropertyName;

		/// <summary>
		/// Заголовок события.
		/// </summary>
		public LocalizableString Caption { get; set; }

		/// <summary>
		/// Аргументы события.
		/// </summary>
		public Collection<DesignModeEventArgumentDescriptor> Arguments { get; }

		#endregion

	}

	#endregion

}
