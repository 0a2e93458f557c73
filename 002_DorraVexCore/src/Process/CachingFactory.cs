namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Concurrent;

	#region Class: CachingFactory

	/// <summary>
	/// Creates factories that build a value once per key and return the kept value afterwards.
	/// </summary>
	internal static class CachingFactory
	{

		#region Methods: Public

		/// <summary>
		/// Creates the factory that keeps the values built by <paramref name="valueFactory"/> under the key
		/// that <paramref name="keySelector"/> gives for the argument.
		/// </summary>
		/// <param name="keySelector">Returns the key of the argument.</param>
		/// <param name="valueFactory">Builds the value.</param>
		public static Func<TArgument, TValue> Create<TArgument, TValue>(Func<TArgument, string> keySelector,
				Func<TValue> valueFactory) {
			var values = new ConcurrentDictionary<string, Lazy<TValue>>();
			return argument => values.GetOrAdd(keySelector(argument), key => new Lazy<TValue>(valueFactory)).Value;
		}

		#endregion

	}

	#endregion

}
