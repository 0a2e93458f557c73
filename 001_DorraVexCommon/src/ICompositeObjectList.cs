namespace DorraVex.Common
{
	using System.Collections.Generic;

	#region Interface: ICompositeObjectList

	/// <summary>
	/// Список объектов из именованных значений.
	/// </summary>
	/// <typeparam name="T">Тип объекта.</typeparam>
	public interface ICompositeObjectList<out T> : IReadOnlyCollection<T>, ISerializableObject
		where T : ICompositeObject
	{
	}

	#endregion

}
