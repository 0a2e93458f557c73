namespace DorraVex.Core
{
	using DorraVex.Core.Entities;

	/// <summary>
	/// Предоставляет возможность обработки схем клиентских единиц.
	/// </summary>
	public interface IClientUnitSchemaDecorator
	{

		#region Methods: Public

		/// <summary>
		/// Возвращает системное имя скомпилированной схемы, актуальное для данной схемы в данном состоянии.
		/// </summary>
		/// <param name="item">Схема, для которой возвращается имя скомпилированного кода.
		/// </param>
		/// <returns>Системное имя скомпилированной схемы.</returns>
		string GetSchemaDescriptor(ISchemaManagerItem item);

		/// <summary>
		/// Возвращает обработанный код схемы клиентской единицы.
		/// </summary>
		/// <param name="schema">Схема клиентской единицы.</param>
		/// <returns>Обработанный код схемы клиентской единицы.</returns>
		string DecorateSource(ClientUnitSchema schema);

		/// <summary>
		/// Возвращает обработанный код схемы объекта.
		/// </summary>
		/// <param name="schema">Схема объекта.</param>
		/// <returns>Обработанный код схемы объекта.</returns>
		string DecorateSource(EntitySchema schema);

		/// <summary>
		/// Возвращает полный путь до схемы клиентской единицы.
		/// </summary>
		/// <param name="item">Схема, для которой осуществляется запрос.</param>
		/// <returns>Полный путь до схемы клиентской единицы.</returns>
		string GetSchemaFullPath(ISchemaManagerItem item);

		#endregion

	}

}
