/*
 * Declares process messages identified by a MessageId, and a store that registers, removes and
 * lists them.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	internal interface IProcessMessage
	{
		Guid MessageId { get; }
	}

	internal interface IProcessMessageStore
	{

		/// <summary>
		/// Register alone requires T to also implement ISerializable; Remove and GetMessages only
		/// need IProcessMessage.
		/// </summary>
		void Register<T>(T message)
			where T : IProcessMessage, ISerializable;

		void Remove<T>(T message)
			where T : IProcessMessage;

		/// <summary>
		/// GetMessages filters by an age given as a TimeSpan.
		/// </summary>
		IList<T> GetMessages<T>(TimeSpan olderThan)
			where T : IProcessMessage;
	}
}
