/*
 * Collects validation messages, each with a full text, a short text, a severity and an optional
 * action, and reports whether any of them is an error. The Add overloads fill in a missing short
 * text, silently skip messages with no usable text, and hand the rest to the base collection.
 */
namespace DorraVex.Core.DB
{
	#region Using Directives

	using System.Collections.ObjectModel;
	using DorraVex.Common;

	#endregion

	public class DBMetaScriptValidationMessage
	{
		#region Fields: Private

		private string _shortMessage;
		private string _message;
		/// <summary>
		/// Starts as Error, so a message made with the constructor alone counts toward HasErrors
		/// until its type is changed.
		/// </summary>
		private MessageType _messageType = MessageType.Error;

		#endregion

		#region Constructors: Public

		public DBMetaScriptValidationMessage(string message, string shortMessage)
		{
			_message = message;
			_shortMessage = shortMessage;
		}

		#endregion

		#region Properties: Public

		public MessageType MessageType
		{
			get
			{
				return _messageType;
			}
			set
			{
				_messageType = value;
			}
		}

		public string ShortMessage
		{
			get
			{
				return _shortMessage;
			}
		}

		public string Message
		{
			get
			{
				return _message;
			}
		}

		public DBMetaAction Action { get; set; }

		#endregion
	}

	public class DBMetaScriptValidationMessageCollection : Collection<DBMetaScriptValidationMessage>
	{
		#region Methods: Public

		public bool HasErrors()
		{
			// Stops at the first Error item, so an empty collection, or one holding only other
			// types, returns false.
			foreach (DBMetaScriptValidationMessage errorsCollectionItem in this)
			{
				if (errorsCollectionItem.MessageType == MessageType.Error)
				{
					return true;
				}
			}
			return false;
		}

		public void Add(MessageType messageType, string message, string shortMessage)
		{
			// An empty short text falls back to the full message, so both texts end up the same.
			if (string.IsNullOrEmpty(shortMessage))
			{
				shortMessage = message;
			}
			// A null or empty message adds nothing and raises no error.
			if (!string.IsNullOrEmpty(message))
			{
				DBMetaScriptValidationMessage errorsCollectionItem = new DBMetaScriptValidationMessage(message, shortMessage)
				{
					MessageType = messageType
				};
				Add(errorsCollectionItem);
			}
		}

		public void Add(MessageType messageType, string message)
		{
			Add(messageType, message, message);
		}

		public void Add(MessageType messageType, DBMetaAction action, string message, string shortMessage)
		{
			if (string.IsNullOrEmpty(shortMessage))
			{
				shortMessage = message;
			}
			// A null action also adds nothing, so this overload never stores a message without an
			// action.
			if ((action != null) && !string.IsNullOrEmpty(message))
			{
				DBMetaScriptValidationMessage errorsCollectionItem = new DBMetaScriptValidationMessage(message, shortMessage)
				{
					MessageType = messageType,
					Action = action
				};
				Add(errorsCollectionItem);
			}
		}

		public void Add(MessageType messageType, DBMetaAction action, string message)
		{
			Add(messageType, action, message, message);
		}

		#endregion
	}
}
