namespace DorraVex.Core
{
	/// <summary>
	/// Предоставляет возможность подключить обработчик события, возникающего при сбое попытки отыскать сборку.
	/// </summary>
	internal interface IAssemblyResolver {

		/// <summary>
		/// Подключает обработчик события, возникающего при сбое попытки отыскать сборку.
		/// </summary>
		void Install();
	}
}
