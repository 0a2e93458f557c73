/*
 * A query executor built only from a SystemUserConnection; it adds no members of its own to
 * QueryExecutor.
 */
namespace DorraVex.Core.DB {
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;

    internal class SystemQueryExecutor : QueryExecutor, ISystemQueryExecutor {

		internal SystemQueryExecutor(SystemUserConnection userConnection) : base(userConnection) {}

	}

}
