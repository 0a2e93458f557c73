namespace DorraVex.Common
{

	#region Class: Option

	/// <summary>
	/// Creates optional values.
	/// </summary>
	public static class Option
	{

		#region Methods: Public

		/// <summary>
		/// Returns an optional value that holds the given value.
		/// </summary>
		public static Option<T> Some<T>(T value) {
			return Option<T>.Some(value);
		}

		/// <summary>
		/// Returns an optional value that holds no value.
		/// </summary>
		public static Option<T> None<T>() {
			return Option<T>.None;
		}

		#endregion

	}

	#endregion

}
