namespace DorraVex.Common
{
	using System;
	using System.Collections;

	#region Interface: IObjectList

	/// <summary>
	/// Список значений одного типа.
	/// </summary>
	public interface IObjectList : IList, ISerializableObject
	{

		/// <summary>
		/// Тип элементов списка.
		/// </summary>
		Type ItemType { get; }

	}

	#endregion

}
