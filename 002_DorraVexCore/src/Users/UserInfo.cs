/*
 * Application-cache entry for one user, kept per contact: unit id, contact id and culture name.
 */
namespace DorraVex.Core.Users
{
	using System;

	[Serializable]
	internal class UserInfo
	{

		#region Properties: Public

		public Guid Id { get; set; }
		public Guid ContactId { get; set; }
		public string CultureName { get; set; }

		#endregion
		
	}
}
