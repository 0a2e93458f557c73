using System;
using DorraVex.Core.Entities;

namespace DorraVex.Core.Store
{
	#region Inteface: IAuthIdStore

	/// <summary>
	/// Authentication id mapping store proxy.
	/// </summary>
	public interface IAuthIdStore
	{

		#region Methods: Public

		/// <summary>
		/// Sets a value for the specified identifier.
		/// </summary>
		/// <param name="id">The identifier of the session being set.</param>
		/// <param name="userName">User name.</param>
		void Set(Guid id, string userName);

		/// <summary>
		/// Removes the value for the specified identifier.
		/// </summary>
		/// <param name="id">The identifier of the session being removed.</param>
		void Remove(Guid id);

		/// <summary>
		/// Checks the existence of the definite identifier of the session.
		/// </summary>
		/// <param name="id">The identifier of the session being checked.</param>
		/// <returns>>Exists or not.</returns>
		bool Exists(Guid id);
		#endregion

	}

	#endregion

}
