namespace DorraVex.Common
{
	using System;

	#region Struct: Option<T>

	/// <summary>
	/// Optional value: either holds a value of type <typeparamref name="T"/> or holds nothing.
	/// </summary>
	[Serializable]
	public struct Option<T>
	{

		#region Fields: Private

		private readonly T _value;

		#endregion

		#region Constructors: Private

		private Option(T value) {
			_value = value;
			HasValue = true;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Optional value that holds nothing.
		/// </summary>
		public static Option<T> None {
			get { return default(Option<T>); }
		}

		/// <summary>
		/// Whether a value is held.
		/// </summary>
		public bool HasValue { get; }

		/// <summary>
		/// The held value. Throws <see cref="InvalidOperationException"/> when no value is held.
		/// </summary>
		public T Value {
			get {
				if (!HasValue) {
					throw new InvalidOperationException("The option holds no value.");
				}
				return _value;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns an optional value that holds the given value.
		/// </summary>
		public static Option<T> Some(T value) {
			return new Option<T>(value);
		}

		/// <summary>
		/// Returns the held value, or <paramref name="defaultValue"/> when no value is held.
		/// </summary>
		public T ValueOr(T defaultValue) {
			return HasValue ? _value : defaultValue;
		}

		/// <summary>
		/// Returns the held value as type <typeparamref name="TResult"/>; nothing when no value is held or the
		/// value is not of that type.
		/// </summary>
		public Option<TResult> As<TResult>() {
			return HasValue && _value is TResult result ? Option<TResult>.Some(result) : Option<TResult>.None;
		}

		/// <summary>
		/// Returns the result of the function for the held value; nothing when no value is held.
		/// </summary>
		public Option<TResult> Map<TResult>(Func<T, TResult> map) {
			ValidateUtilities.CheckArgumentNull(map, "map");
			return HasValue ? Option<TResult>.Some(map(_value)) : Option<TResult>.None;
		}

		/// <summary>
		/// Calls the action for the held value, when a value is held.
		/// </summary>
		public void ExecuteIfHasValue(Action<T> action) {
			ValidateUtilities.CheckArgumentNull(action, "action");
			if (HasValue) {
				action(_value);
			}
		}

		/// <inheritdoc />
		public override string ToString() {
			return HasValue ? Convert.ToString(_value) : string.Empty;
		}

		#endregion

	}

	#endregion

}
