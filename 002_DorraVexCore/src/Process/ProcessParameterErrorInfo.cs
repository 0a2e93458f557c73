/*
 * Holds the error type and error data attached to a process schema parameter. Equality compares
 * the error type and the dictionary's contents, and Clone copies the dictionary so that a clone
 * can be changed on its own. ProcessParameterInfo uses this equality when it compares its
 * ErrorInfo.
 */
namespace DorraVex.Core.Process
{

	#region Using Directives

	using System;
	using DorraVex.Common.Json;
	using System.Collections.Generic;

	#endregion

	/// <summary>
	/// Информация об ошибках базового параметра схемы процесса.
	/// </summary>
	[Serializable]
	internal class ProcessParameterErrorInfo : ICloneable
	{
		#region Properties: Public

		/// <summary>
		/// Тип ошибки.
		/// </summary>
		public ProcessParameterInfoErrorType ErrorType { get; set; }

		/// <summary>
		/// Информация об ошибке.
		/// </summary>
		public Dictionary<string, string> ErrorData { get; set; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Runs after GetIsEquals has matched the counts, so finding every key with an equal value
		/// in the other dictionary means the two hold the same pairs.
		/// </summary>
		private bool GetAreEqualKeyValuePairs(Dictionary<string, string> otherErrorData)
		{
			foreach (string dictionaryKey in ErrorData.Keys)
			{
				if (!otherErrorData.TryGetValue(dictionaryKey, out string otherValue)) 
				{
					return false;
				}
				// A null value equals only a null value; non-null values are compared with string
				// Equals, which is ordinal.
				if (!ErrorData[dictionaryKey]?.Equals(otherValue) ?? otherValue != null) 
				{
					return false;
				}
			}
			return true;
		}

		private bool GetIsEquals(Dictionary<string, string> otherErrorData) 
		{
			// Two null dictionaries count as equal, and a null dictionary never equals a non-null
			// one, even an empty one.
			if (ErrorData == null && otherErrorData == null) 
			{
				return true;
			}
			if (ErrorData == null || otherErrorData == null || ErrorData.Count != otherErrorData.Count) 
			{
				return false;	
			}
			return GetAreEqualKeyValuePairs(otherErrorData);
		}

		#endregion

		#region Methods: Public

		public object Clone() 
		{
			return new ProcessParameterErrorInfo {
				ErrorType = this.ErrorType,
				ErrorData = this.ErrorData == null ? null : new Dictionary<string, string>(this.ErrorData)
			};
		}

		public override bool Equals(object other)
		{
			var otherInfo = other as ProcessParameterErrorInfo;
			if (otherInfo == null || ErrorType != otherInfo.ErrorType) 
			{
				return false;
			}
			return GetIsEquals(otherInfo.ErrorData);
		}

		public override int GetHashCode()
		{
			// Mixes ErrorType times 397 with the dictionary's own GetHashCode, or with 0 when
			// ErrorData is null.
			return (int)ErrorType * 397 ^ (ErrorData != null ? ErrorData.GetHashCode() : 0);
		}

		public override string ToString()
		{
			return this.Serialize();
		}

		#endregion
	}

}
