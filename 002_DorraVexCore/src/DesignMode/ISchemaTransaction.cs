namespace DorraVex.Core.DesignMode
{
	using System;

	#region Interface: ISchemaTransaction

	/// <summary>
	/// Transaction over the saving of schemas.
	/// </summary>
	public interface ISchemaTransaction : IDisposable
	{

		#region Methods: Public

		/// <summary>
		/// Starts the transaction.
		/// </summary>
		void StartTransaction();

		/// <summary>
		/// Commits the transaction.
		/// </summary>
		void CommitTransaction();

		/// <summary>
		/// Rolls back the transaction.
		/// </summary>
		void RollbackTransaction();

		#endregion

	}

	#endregion

}
