/*
 * Routes select queries of a CRUD data service through the SSP query extensions, both
 * synchronously and asynchronously, using the service's user connection.
 */
using DorraVex.Core;
using DorraVex.Core.DI;
using DorraVex.Nui.ServiceModel.DataContract;
using DorraVex.Nui.ServiceModel.Extensions;
using DorraVex.Web.FileSecurity;
using System.Threading.Tasks;

namespace DorraVex.Nui.ServiceModel
{
	
	public class BaseSspCrudDataService : BaseCrudDataService
	{
		/// <summary>
		/// Takes the file security validator directly, so it can be supplied without the container.
		/// </summary>
		internal BaseSspCrudDataService(UserConnection userConnection, IFileSecurityValidator fileSecurityValidator)
			: base(userConnection, fileSecurityValidator) { }

		/// <summary>
		/// Resolves the file security validator from the core container before delegating to the
		/// internal constructor.
		/// </summary>
		public BaseSspCrudDataService(UserConnection userConnection)
			: this(userConnection, CoreApiContainer.Resolve<IFileSecurityValidator>()) { }

		protected internal override SelectQueryResponse InternalPost(SelectQuery query) {
			return query.ExecuteSspSelectQuery(UserConnection);
		}

		/// <summary>
		/// Awaits the SSP extension rather than blocking, so the asynchronous path stays
		/// non-blocking.
		/// </summary>
		protected internal override async Task<SelectQueryResponse> InternalPostAsync(SelectQuery query) {
			return await query.ExecuteSspSelectQueryAsync(UserConnection);
		}
	}
}
