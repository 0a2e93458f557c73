namespace DorraVex.Common
{
	using System;
	using System.Collections;

	#region Class: ValidateUtilities

	/// <summary>
	/// Checks arguments and dependencies, throwing when a check fails.
	/// </summary>
	public static class ValidateUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Throws <see cref="ArgumentNullException"/> when the argument is null.
		/// </summary>
		public static void CheckArgumentNull(this object argumentValue, string argumentName) {
			if (argumentValue == null) {
				throw new ArgumentNullException(argumentName);
			}
		}

		/// <summary>
		/// Throws <see cref="ArgumentNullOrEmptyException"/> when the string is null or empty.
		/// </summary>
		public static void CheckArgumentNullOrEmpty(this string argumentValue, string argumentName) {
			if (string.IsNullOrEmpty(argumentValue)) {
				throw new ArgumentNullOrEmptyException(argumentName);
			}
		}

		/// <summary>
		/// Throws <see cref="ArgumentNullOrEmptyException"/> when the collection is null or has no items.
		/// </summary>
		public static void CheckArgumentNullOrEmpty(this IEnumerable argumentValue, string argumentName) {
			if (argumentValue == null || !argumentValue.GetEnumerator().MoveNext()) {
				throw new ArgumentNullOrEmptyException(argumentName);
			}
		}

		/// <summary>
		/// Throws <see cref="ArgumentNullOrEmptyException"/> when the string is null, empty or white space.
		/// </summary>
		public static void CheckArgumentNullOrWhiteSpace(this string argumentValue, string argumentName) {
			if (string.IsNullOrWhiteSpace(argumentValue)) {
				throw new ArgumentNullOrEmptyException(argumentName);
			}
		}

		/// <summary>
		/// Throws <see cref="ArgumentEmptyException"/> when the identifier is empty.
		/// </summary>
		public static void CheckArgumentEmpty(this Guid argumentValue, string argumentName) {
			if (argumentValue == Guid.Empty) {
				throw new ArgumentEmptyException(argumentName);
			}
		}

		/// <summary>
		/// Throws <see cref="InvalidOperationException"/> when the dependency is null.
		/// </summary>
		public static void CheckDependencyNull(this object dependency, string dependencyName) {
			if (dependency == null) {
				throw new InvalidOperationException($"Dependency \"{dependencyName}\" is not set.");
			}
		}

		/// <summary>
		/// Returns the dependency, throwing <see cref="InvalidOperationException"/> when it is null.
		/// </summary>
		public static T EnsureDependencyNotNull<T>(this T dependency, string dependencyName) where T : class {
			CheckDependencyNull(dependency, dependencyName);
			return dependency;
		}

		#endregion

	}

	#endregion

}
