namespace DorraVex.Common
{
	using System;

	#region Class: DorraVexObsoleteAttribute

	/// <summary>
	/// Помечает член как устаревший: версию, с которой он устарел, и что использовать вместо него.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public sealed class DorraVexObsoleteAttribute : Attribute
	{

		#region Constructors: Public

		/// <summary>
		/// Создает атрибут с сообщением, например "7.13.0 | Use X instead".
		/// </summary>
		/// <param name="message">Сообщение.</param>
		public DorraVexObsoleteAttribute(string message) {
			Message = message;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Сообщение.
		/// </summary>
		public string Message { get; }

		#endregion

	}

	#endregion

}
