namespace DorraVex.Core.Process
{
	using System.Security.Principal;

	/// <summary>
	/// Builds a security engine bound to one user connection, so checks run for that user.
	/// </summary>
	internal delegate IProcessSecurityEngine ProcessSecurityEngineFactory(UserConnection userConnection);
	/// <exclude/>
	/// <summary>
	/// Preflight engine.
	/// </summary>
	public interface IProcessSecurityEngine
	{
		/// <summary>
		/// Checks if current user can assign the specified admin unit to rights in schema or also
		/// can change the administration unit.
		/// </summary>
		/// <param name="adminUnitId">Admin unit identifier.</param>
		void CheckCanChangeGrantee(System.Guid adminUnitId);

		/// <summary>
		/// Checks if user with specified admin units can execute specified schema.
		/// </summary>
		/// <param name="schemaUId">Schema identifier.</param>
		/// <param name="adminUnitId">Admin unit identifier.</param>
		void CheckCanExecute(System.Guid schemaUId, System.Guid adminUnitId);

		/// <summary>
		/// Adds specified schema and admin unit to rights execution list.
		/// </summary>
		/// <param name="schemaUId">Schema identifier.</param>
		/// <param name="adminUnitId">Admin unit identifier.</param>
		/// <param name="canExecute">Execution flag.</param>
		void SetExecutionGrantee(System.Guid schemaUId, System.Guid adminUnitId, bool canExecute);

		/// <summary>
		/// Sets grantee position.
		/// </summary>
		/// <param name="schemaUId">Schema identifier.</param>
		/// <param name="adminUnitId">Admin unit identifier.</param>
		/// <param name="position">Position value.</param>
		void SetGranteePosition(System.Guid schemaUId, System.Guid adminUnitId, int position);

		/// <summary>
		/// Removes specified schema and admin unit from rights execution list.
		/// </summary>
		/// <param name="schemaUId">Schema identifier.</param>
		/// <param name="adminUnitId">Admin unit identifier.</param>
		void DeleteExecutionGrantee(System.Guid schemaUId, System.Guid adminUnitId);
	}
}
