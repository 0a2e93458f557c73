namespace DorraVex.Core.Users
{
	using System;
	using System.Runtime.Serialization;
	using DorraVex.Common;

	/// <summary>
	/// Исключение, возникающее при невозможности определить менеджера для сотрудника.
	/// </summary>
	[Serializable]
	public class ManagerIsNotFoundException: InvalidObjectStateException
	{
		#region Constructors: Protected

		/// <summary>
		/// Инициализирует экземпляр класса <see cref="ManagerIsNotFoundException"/>
		/// из сериализованного объекта.
		/// </summary>
		/// <param name="info">Объект, содержащий данные об исключении.</param>
		/// <param name="context">Контекст сериализации.</param>
		protected ManagerIsNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			// Restores the id written as a string by GetObjectData, so both sides must keep the
			// same key name.
			UserContactId = new Guid(info.GetString("UserContactId"));
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса <see cref="ManagerIsNotFoundException"/> с указанным
		/// идентификатором контакта сотрудника.
		/// </summary>
		/// <param name="userContactId">Идентификатор контакта сотрудника.</param>
		public ManagerIsNotFoundException(Guid userContactId)
			: base(new LocalizableString(
				"DorraVex.Core",
				"OrgStructure.Exception.ManagerIsNotFoundByContactId")
				.Format(userContactId)) {
			UserContactId = userContactId;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает идентификатор контакта сотрудника, для которого не был найден менеджер.
		/// </summary>
		public Guid UserContactId { get; }

		#endregion

		#region Methods: Public

		/// <inheritdoc/>
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			// Base data is written first so the base deserialization constructor finds its values.
			base.GetObjectData(info, context);
			// Stored under the same key the deserialization constructor reads; the Guid is parsed
			// back from its string form.
			info.AddValue("UserContactId", UserContactId);
		}

		#endregion
	}
}
