namespace DorraVex.Core.Compilation
{
	using System;

	/// <summary>
	/// Options for one background OData build; an empty RecipientContactId means the current user's
	/// contact.
	/// </summary>
	public class ODataBackgroundBuildSetting
	{
		/// <summary>
		/// Параметр означает, необходимо ли создание уведомления о результатах компиляции.
		/// </summary>
		public bool NeedSendNotification { get; set; }

		/// <summary>
		/// Идентификатор контакта, который получит уведомление по завершению компиляции.
		/// </summary>
		public Guid RecipientContactId { get; set; }
	}
}
