namespace DorraVex.Common
{
	using System;

	#region Class: TypeUtilities

	/// <summary>
	/// Extension methods that work with types.
	/// </summary>
	public static class TypeUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Returns the default value of the type: null for a reference type.
		/// </summary>
		public static object GetDefValue(this Type type) {
			return ReflectionUtilities.GetDefValue(type);
		}

		#endregion

	}

	#endregion

}
