namespace DorraVex.Core
{
	using System.Reflection;

	#region Class: DesignModeEventArgumentDescriptor

	/// <summary>
	/// Описание аргумента события: свойство класса аргументов события.
	/// </summary>
	public class DesignModeEventArgumentDescriptor
	{

		#region Properties: Public

		/// <summary>
		/// Имя аргумента.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Свойство класса аргументов события.
		/// </summary>
		public PropertyInfo PropertyInfo { get; set; }

		#endregion

	}

	#endregion

}
