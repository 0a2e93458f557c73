namespace DorraVex.Common
{

	#region Interface: ILazyProperty

	/// <summary>
	/// Свойство объекта, значение которого хранится до создания объекта.
	/// </summary>
	/// <typeparam name="TOwner">Тип объекта.</typeparam>
	public interface ILazyProperty<in TOwner>
	{

		/// <summary>
		/// Передает сохраненное значение созданному объекту.
		/// </summary>
		/// <param name="instance">Объект.</param>
		void InitValue(TOwner instance);

	}

	#endregion

}
