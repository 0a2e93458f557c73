namespace DorraVex.Core.DB
{
	using System;

	/// <summary>
	/// Grantee of entity record operation.
	/// </summary>
	[Serializable]
	public class EntityOperationGrantee
	{
		

		/// <summary>
		/// Holds an operation id paired with the admin unit id it is granted to.
		/// </summary>
		public Guid OperationId {get;set;}

		public Guid SysAdminUnitId { get; set; }
	}
}
