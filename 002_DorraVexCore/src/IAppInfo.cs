namespace DorraVex.Core
{
	using System;

	/// <summary>
	/// Интерфейс информации о приложении.
	/// </summary>
	public interface IAppInfo
	{

		#region Properties: public

		/// <summary>
		/// Уникальный идентификатор рабочего пространства.
		/// </summary>
		Guid WorkspaceId { get; }

		#endregion

	}
}
