namespace DorraVex.Common
{

	#region Class: OrderDirectionUtilities

	/// <summary>
	/// Methods that work with sort directions.
	/// </summary>
	public static class OrderDirectionUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Returns the strict sort direction that the sort direction stands for.
		/// </summary>
		public static OrderDirectionStrict ToStrict(this OrderDirection orderDirection) {
			switch (orderDirection) {
				case OrderDirection.Ascending:
					return OrderDirectionStrict.Ascending;
				case OrderDirection.Descending:
					return OrderDirectionStrict.Descending;
				default:
					return OrderDirectionStrict.None;
			}
		}

		#endregion

	}

	#endregion

}
