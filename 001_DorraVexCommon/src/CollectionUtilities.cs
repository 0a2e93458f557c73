namespace DorraVex.Common
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;

	#region Class: CollectionUtilities

	/// <summary>
	/// Methods that work with collections.
	/// </summary>
	public static class CollectionUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Calls the action for each item.
		/// </summary>
		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action) {
			ValidateUtilities.CheckArgumentNull(action, "action");
			if (source == null) {
				return;
			}
			foreach (T item in source) {
				action(item);
			}
		}

		/// <summary>
		/// Calls the action for each item of the collection, cast to type <typeparamref name="T"/>.
		/// </summary>
		public static void ForEach<T>(IEnumerable source, Action<T> action) {
			ValidateUtilities.CheckArgumentNull(action, "action");
			if (source == null) {
				return;
			}
			foreach (object item in source) {
				action((T)item);
			}
		}

		/// <summary>
		/// Whether the sequence is null or has no items.
		/// </summary>
		public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) {
			return source == null || !source.Any();
		}

		/// <summary>
		/// Whether the collection is null or has no items.
		/// </summary>
		public static bool IsNullOrEmpty(IEnumerable source) {
			return source == null || !source.GetEnumerator().MoveNext();
		}

		/// <summary>
		/// Whether the sequence has no items; a null sequence has none.
		/// </summary>
		public static bool IsEmpty<T>(this IEnumerable<T> source) {
			return source == null || !source.Any();
		}

		/// <summary>
		/// Whether the sequence has items.
		/// </summary>
		public static bool IsNotEmpty<T>(this IEnumerable<T> source) {
			return source != null && source.Any();
		}

		/// <summary>
		/// Returns the first item that matches the predicate, or the default value.
		/// </summary>
		public static T Find<T>(this IEnumerable<T> source, Func<T, bool> predicate) {
			ValidateUtilities.CheckArgumentNull(predicate, "predicate");
			return source == null ? default(T) : source.FirstOrDefault(predicate);
		}

		/// <summary>
		/// Adds the items to the collection.
		/// </summary>
		public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> items) {
			ValidateUtilities.CheckArgumentNull(target, "target");
			if (items == null) {
				return;
			}
			foreach (T item in items.ToList()) {
				target.Add(item);
			}
		}

		/// <summary>
		/// Adds the item to the collection unless the collection holds it. Returns whether the item was added.
		/// </summary>
		public static bool AddIfNotExists<T>(this ICollection<T> target, T item) {
			ValidateUtilities.CheckArgumentNull(target, "target");
			if (target.Contains(item)) {
				return false;
			}
			target.Add(item);
			return true;
		}

		/// <summary>
		/// Adds to the collection each of the items that it does not hold.
		/// </summary>
		public static void AddRangeIfNotExists<T>(this ICollection<T> target, IEnumerable<T> items) {
			ValidateUtilities.CheckArgumentNull(target, "target");
			if (items == null) {
				return;
			}
			foreach (T item in items.ToList()) {
				AddIfNotExists(target, item);
			}
		}

		/// <summary>
		/// Removes the items from the collection.
		/// </summary>
		public static void RemoveRange<T>(this ICollection<T> target, IEnumerable<T> items) {
			ValidateUtilities.CheckArgumentNull(target, "target");
			if (items == null) {
				return;
			}
			foreach (T item in items.ToList()) {
				target.Remove(item);
			}
		}

		/// <summary>
		/// Splits the sequence into parts of at most <paramref name="chunkSize"/> items.
		/// </summary>
		public static IEnumerable<IEnumerable<T>> SplitOnChunks<T>(this IEnumerable<T> source, int chunkSize) {
			ValidateUtilities.CheckArgumentNull(source, "source");
			if (chunkSize <= 0) {
				throw new ArgumentOutOfRangeException("chunkSize");
			}
			return source.Chunk(chunkSize);
		}

		/// <summary>
		/// Gets the item at the index of the list. Returns false when the index is out of the list.
		/// </summary>
		public static bool TryGetItemByIndex<T>(IList<T> source, int index, out T item) {
			item = default(T);
			if (source == null) {
				return false;
			}
			try {
				if (index < 0 || index >= source.Count) {
					return false;
				}
				item = source[index];
				return true;
			} catch (ArgumentOutOfRangeException) {
				return false;
			}
		}

		/// <summary>
		/// Joins the string forms of the items with the separator.
		/// </summary>
		public static string GetItemsString(this IEnumerable source, string separator) {
			if (source == null) {
				return string.Empty;
			}
			return string.Join(separator, source.Cast<object>()
				.Select(item => Convert.ToString(item, CultureInfo.InvariantCulture)));
		}

		/// <summary>
		/// Whether the dictionary holds the value, ignoring case.
		/// </summary>
		public static bool ContainsValueIgnoreCase<TKey>(this IDictionary<TKey, string> source, string value) {
			return source != null && source.Values.Any(item => string.Equals(item, value,
				StringComparison.OrdinalIgnoreCase));
		}

		#endregion

	}

	#endregion

}
