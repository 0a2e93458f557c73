namespace DorraVex.Core
{
	using System;

	#region Enum: Public
	/// <summary>
	/// Values are set explicitly, which keeps stored numbers stable if members are reordered.
	/// </summary>
	public enum DesignModeCollectionType {

		/// <summary>
		/// Не определено.
		/// </summary>
		None = 0,

		/// <summary>
		/// В данную коллекцию можно добавлять объекты только одного типа.
		/// </summary>
		SimilarItemType = 1,

		/// <summary>
		/// В данную коллекцию можно добавлять objекты различных типов.
		/// </summary>
		MixedItemType = 2
	}
	#endregion

}
