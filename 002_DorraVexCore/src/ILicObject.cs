namespace DorraVex.Core
{
	using System.Collections.Generic;

	/// <summary>
	/// Предоставляет доступ к добавлению операций лицензирования.
	/// </summary>
	public interface ILicObject
	{
		#region Properties: Public

		/// <summary>
		/// Префикс операций лицензирования.
		/// </summary>
		string LicOperationPrefix { get; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Добавляет операции лицензирования описания схемы.
		/// </summary>
		/// <param name="operations">Операции лицензирования.</param>
		void AddLicOperations(ICollection<string> operations);

		#endregion

	}
}
