namespace DorraVex.Common
{
	using System;
	using System.Collections.Generic;

	#region Class: ObjectListUtilities

	/// <summary>
	/// Keeps the shared numbering of the types of values that object lists and composite objects hold.
	/// </summary>
	public static class ObjectListUtilities
	{

		#region Fields: Private

		private static readonly Type[] _types = {
			typeof(string), typeof(int), typeof(long), typeof(decimal), typeof(double), typeof(float),
			typeof(bool), typeof(DateTime), typeof(Guid), typeof(TimeSpan), typeof(byte[]), typeof(short),
			typeof(byte), typeof(DateTimeOffset), typeof(LocalizableString)
		};

		private static readonly Dictionary<Type, int> _typeIndexes = CreateTypeIndexes();

		#endregion

		#region Methods: Private

		private static Dictionary<Type, int> CreateTypeIndexes() {
			var typeIndexes = new Dictionary<Type, int>();
			for (int i = 0; i < _types.Length; i++) {
				typeIndexes.Add(_types[i], i + 1);
			}
			return typeIndexes;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the index of the type, starting from 1; nothing when the type has no index.
		/// </summary>
		public static Option<int> GetIndexOfType(Type type) {
			if (type != null && _typeIndexes.TryGetValue(type, out int index)) {
				return Option<int>.Some(index);
			}
			return Option<int>.None;
		}

		/// <summary>
		/// Returns the type of the index; nothing when no type has the index.
		/// </summary>
		public static Option<Type> GetTypeByIndex(int index) {
			return index >= 1 && index <= _types.Length ? Option<Type>.Some(_types[index - 1]) : Option<Type>.None;
		}

		#endregion

	}

	#endregion

}
