/*
 * Compares query parameters by name only: two parameters with equal names but different values
 * count as equal in hashed collections.
 */
using System.Collections.Generic;

namespace DorraVex.Core.DB
{

	#region Classe: QueryParameterComparer

	/// <summary>
	/// Реализует интерфейc <see cref="IEqualityComparer{QueryParameter}" />
	/// </summary>
	internal class QueryParameterComparer : IEqualityComparer<QueryParameter> {

		#region Methods: Public

		public bool Equals(QueryParameter x, QueryParameter y) {
			if (ReferenceEquals(x, y)) {
				return true;
			}
			if ((x is null) || (y is null)) {
				return false;
			}
			return (x.Name == y.Name);
		}

		public int GetHashCode(QueryParameter parameter) {
			// A null parameter or a null name hashes to 0, and two parameters with null names also
			// compare equal.
			if ((parameter == null) || (parameter.Name == null)) {
				return 0;
			}
			return parameter.Name.GetHashCode();
		}

		#endregion

	}

	#endregion

}
