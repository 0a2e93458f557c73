namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Core.DB;

	#region Class: SysProcessElementToDoHelper

	/// <summary>
	/// Removes the to-do records (SysProcessElementToDo) of the process instances of a process schema.
	/// </summary>
	internal class SysProcessElementToDoHelper : ISysProcessElementToDoHelper
	{

		#region Fields: Private

		private readonly UserConnection _userConnection;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates the helper that deletes through the connection.
		/// </summary>
		public SysProcessElementToDoHelper(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public void DeleteByProcessSchemaId(Guid processSchemaId) {
			Select processIds = new Select(_userConnection).Column("Id").From("SysProcessData")
				.Where("SysSchemaId").IsEqual(Column.Parameter(processSchemaId)) as Select;
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection()) {
				new Delete(_userConnection).From("SysProcessElementToDo")
					.Where("SysProcessDataId").In(processIds)
					.Execute(dbExecutor);
			}
		}

		#endregion

	}

	#endregion

}
