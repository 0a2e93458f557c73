/*
 * IProcessNotifier that discards every notification: Publish, Update and Cancel all have empty
 * bodies.
 */
using System;
using DorraVex.Core.Factories;

namespace DorraVex.Core.Process
{
	public class EmptyProcessNotifier : IProcessNotifier
	{
		public void Publish(ProcessElementNotification notification)
		{}

		public void Update(ProcessElementNotification notification)
		{}

		public void Cancel(Guid id)
		{}
	}
}
