/*
 * Calls Publish, Update and Cancel of ProcessNotifier in order on one notification. After each
 * call it reads the Title of the SysProcessElementToDo row with the notification's Id, expecting
 * the first title, then the changed title, then null once the row is gone.
 */
namespace DorraVex.Tests.Process
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// The reminders of process elements: a to-do of an element is published, updated and cancelled in
	/// <c>SysProcessElementToDo</c>.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessNotifierTests
	{

		private readonly UserConnection _userConnection;

		public ProcessNotifierTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		private string ReadTitle(Guid id) {
			return new Select(_userConnection).Column("Title").From("SysProcessElementToDo")
				.Where("Id").IsEqual(Column.Parameter(id)).ExecuteScalar<string>();
		}

		[Fact]
		public void PublishUpdateCancel_ElementToDo_IsWrittenChangedAndDeleted() {
			var notifier = new ProcessNotifier(_userConnection);
			// The to-do is made for the contact of the current user; its Id is the key that Update
			// and Cancel use.
			var notification = new ProcessElementNotification {
				Id = Guid.NewGuid(), ContactId = _userConnection.CurrentUser.ContactId, Title = "Call the customer",
				ElementSchemaUId = Guid.NewGuid(), StartDate = DateTime.UtcNow
			};
			notifier.Publish(notification);
			Assert.Equal("Call the customer", ReadTitle(notification.Id));
			notification.Title = "Call the customer again";
			notifier.Update(notification);
			Assert.Equal("Call the customer again", ReadTitle(notification.Id));
			notifier.Cancel(notification.Id);
			Assert.Null(ReadTitle(notification.Id));
		}

	}
}
