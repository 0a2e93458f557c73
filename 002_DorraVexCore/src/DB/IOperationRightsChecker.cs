namespace DorraVex.Core.DB
{
	using System;

	#region Interface: IOperationRightsChecker

	/// <summary>
	/// Checker of the rights on the administered operations.
	/// </summary>
	public interface IOperationRightsChecker
	{

		/// <summary>
		/// Shows whether the current user can execute the operation.
		/// </summary>
		bool GetCanExecuteOperation(string code);

		/// <summary>
		/// Shows whether the administration unit can execute the operation.
		/// </summary>
		bool GetCanExecuteOperation(string code, Guid adminUnitId);

		/// <summary>
		/// Throws when the current user cannot execute the operation.
		/// </summary>
		void CheckCanExecuteOperation(string code);

		/// <summary>
		/// Throws when the administration unit cannot execute the operation.
		/// </summary>
		void CheckCanExecuteOperation(string code, Guid adminUnitId);

	}

	#endregion

}
