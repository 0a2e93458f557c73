namespace DorraVex.Core.DB
{

	#region Enum: HierarchicalSelectType

	/// <summary>
	/// Направление иерархической выборки.
	/// </summary>
	public enum HierarchicalSelectType
	{
		/// <summary>
		/// Выборка дочерних записей.
		/// </summary>
		Children,

		/// <summary>
		/// Выборка родительских записей.
		/// </summary>
		Parents
	}

	#endregion

}
