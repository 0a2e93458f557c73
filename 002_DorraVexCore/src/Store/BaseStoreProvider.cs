/*
 * Keeps one store per value of the level enum in an array indexed by the level's integer value.
 * The indexer replaces a slot or reads it, throwing when the slot is empty. HasStore checks a slot
 * without throwing.
 */
namespace DorraVex.Core.Store
{
	using System;
	using DorraVex.Common;

	/// <summary>
	/// Base class of the storage provider.
	/// </summary>
	public abstract class BaseStoreProvider<TStore, TStoreLevel>
		where TStore : class
		where TStoreLevel : struct
	{
		#region Fields: Private

		/// <summary>
		/// The array length is the enum's member count, so indexing assumes level values run from
		/// zero upward without gaps.
		/// </summary>
		private readonly TStore[] _items = new TStore[Enum.GetValues(typeof(TStoreLevel)).Length];

		#endregion

		#region Properties: Public

		public TStore this[TStoreLevel level]
		{
			get
			{
				TStore item = _items[Convert.ToInt32(level)];
				if (item == null) {
					var enumLevel = (Enum)Convert.ChangeType(level, typeof(Enum));
					throw new InvalidObjectStateException(
						string.Format(new LocalizableString("DorraVex.Core",
							"BaseStoreProvider.Exception.LevelHasNoData"), enumLevel.ToLocalizedString()));
				}

				return item;
			}
			set => _items[Convert.ToInt32(level)] = value;
		}

		#endregion

		#region Methods: Internal

		internal bool HasStore(TStoreLevel level) {
			return _items[Convert.ToInt32(level)] != null;
		}

		#endregion
	}
}
