namespace DorraVex.Core.Entities
{
	using System;
	using System.Runtime.Serialization;

	#region Class: EntityAlreadyDeletedException

	/// <summary>
	/// The exception thrown when an entity that was deleted is deleted again.
	/// </summary>
	[Serializable]
	public class EntityAlreadyDeletedException : Exception
	{

		#region Constructors: Protected

		protected EntityAlreadyDeletedException(SerializationInfo info, StreamingContext context)
				: base(info, context) {
		}

		#endregion

		#region Constructors: Public

		public EntityAlreadyDeletedException(string message) : base(message) {
		}

		#endregion

	}

	#endregion

}
