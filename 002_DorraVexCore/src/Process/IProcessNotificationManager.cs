/*
 * Creates, updates and deletes process element notifications; update and delete each return a
 * bool.
 */
namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Core.Factories;

	interface IProcessNotificationManager
	{
		void Create(ProcessElementNotification notification);
		
		bool Update(ProcessElementNotification notification);

		bool Delete(Guid id);
	}
}
