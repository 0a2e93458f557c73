namespace DorraVex.Core
{
	using System.Collections.Generic;
	using DorraVex.Core.Factories;

	/// <summary>
	/// Предоставляет возможность получения информации о функциональных возможностях, доступных в 
	/// данной конфигурации.
	/// </summary>
	public interface ICompatibilityFeatures
	{

		/// <summary>
		/// Возвращает список функциональных возможностей, которые доступны в данной конфигурации.
		/// </summary>
		/// <returns>Список функциональных возможностей, которые доступны в данной конфигурации.</returns>
		IList<string> GetFeatures();

	}
}
