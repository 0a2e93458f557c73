namespace DorraVex.Core.DB
{
	using System.Data.Common;

	#region Class: CommonDbException

	/// <summary>
	/// Ошибка БД с общим сообщением, за которым скрыты подробности исходной ошибки.
	/// </summary>
	public class CommonDbException : DbException
	{

		#region Constructors: Public

		/// <summary>
		/// Создаёт ошибку БД с сообщением.
		/// </summary>
		/// <param name="message">Сообщение.</param>
		public CommonDbException(string message) : base(message) {
		}

		#endregion

	}

	#endregion

}
