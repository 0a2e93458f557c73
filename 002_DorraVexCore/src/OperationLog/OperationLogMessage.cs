namespace DorraVex.Core.OperationLog
{
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using global::Common.Logging;
	using System;

	/// <summary>
	/// Log message that will be handled by OperationLogger. Has info about current operation.
	/// </summary>
	public class OperationLogMessage : ILogMessage
	{
		#region Fields: Private
		private string _clientIP = null;
		private bool _isOwnerIdInitialized;
		private Guid _ownerId = Guid.Empty;
		private string _ownerName = null;
		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="OperationLogMessage"/> class.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		public OperationLogMessage(UserConnection userConnection) {
			UserConnection = userConnection;
			// The date is taken once at construction in UTC, so a message built early and logged
			// later keeps the time it was created, not the time it was written.
			Date = DateTimeProvider.Instance.UtcNow;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Provides user connection info.
		/// </summary>
		public UserConnection UserConnection { get; }

		/// <summary>
		/// Provides operation type info.
		/// </summary>
		public OperationType Type { get; set; }

		/// <summary>
		/// Date the operation occurred.
		/// </summary>
		public DateTime Date { get; private set; }

		/// <summary>
		/// Operation result.
		/// </summary>
		public OperationResult Result { get; set; }

		/// <summary>
		/// Client ip.
		/// </summary>
		public string ClientIP {
			get {
				// The value is read lazily from the current user and cached, but a null result is
				// not cached, so a user with no IP is queried again on every read.
				return _clientIP ?? (_clientIP = UserConnection.CurrentUser.ClientIP);
			}
			internal set {
				_clientIP = value;
			}
		}

		/// <summary>
		/// Contact record owner id (who performed current operation).
		/// </summary>
		public Guid OwnerId {
			get {
				// A separate flag is needed because Guid.Empty is a valid value; an explicitly set
				// empty id must not be overwritten by the current user's contact.
				if (!_isOwnerIdInitialized) {
					_ownerId = UserConnection.CurrentUser.ContactId;
					_isOwnerIdInitialized = true;
				}
				return _ownerId;
			}
			set {
				_ownerId = value;
				_isOwnerIdInitialized = true;
			}
		}

		/// <summary>
		/// Name of the contact (who performed current operation).
		/// </summary>
		public string OwnerName {
			get {
				return _ownerName ?? (_ownerName = UserConnection.CurrentUser.ContactName);
			}
			set {
				_ownerName = value;
			}
		}
		
		/// <summary>
		/// Operation info.
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// Returns a string that represents the current object. 
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString() {
			// A message with no text is treated as invalid and makes ToString throw, so callers
			// must set Message before the logger formats the record.
			if (string.IsNullOrEmpty(Message)) {
				throw new ArgumentNullOrEmptyException("Message");
			}
			return Message;
		}

		#endregion
	}
}
