namespace DorraVex.Common
{
	using System.Collections.Generic;

	#region Class: DataNode

	/// <summary>
	/// Узел дерева данных, которое читают <see cref="JsonDataReader"/> и <see cref="XmlDataReader"/>.
	/// </summary>
	internal sealed class DataNode
	{

		#region Properties: Public

		/// <summary>
		/// Имя значения; пустое у элементов коллекции JSON.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Значение листа или исходный узел объекта и коллекции.
		/// </summary>
		public object Value { get; set; }

		/// <summary>
		/// Вложенные значения объекта или элементы коллекции; null у листа.
		/// </summary>
		public List<DataNode> Children { get; set; }

		/// <summary>
		/// Признак коллекции: в нее входят перед первым элементом, а не на первом значении.
		/// </summary>
		public bool IsCollection { get; set; }

		#endregion

	}

	#endregion

}
