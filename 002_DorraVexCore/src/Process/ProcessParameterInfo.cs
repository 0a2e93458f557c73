/*
 * Describes one process parameter: its name, type UId, value, where the value comes from, its
 * initial value and source, path maps and flags. Equals compares only the name, type, source,
 * collection flag, value and error info; the initial value and source, the path dictionaries,
 * MustReadFromParameterStore and IsNotActual are not compared. ToString writes a compact JSON
 * object of a similar subset, and Clone makes a copy whose dictionaries and error info are
 * separate from the original's.
 */
namespace DorraVex.Core.Process
{

	#region Using Directives

	using System;
	using DorraVex.Common;
	using DorraVex.Common.Json;
	using System.Diagnostics;
	using Newtonsoft.Json.Linq;
	using System.Collections.Generic;

	#endregion
	
	/// <summary>
	/// Информация о параметре процесса.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("Name = {Name}")]
	public class ProcessParameterInfo
	{
		#region Properties: Internal

		/// <summary>
		/// Compared in Equals and written by ToString, but it is not settable from outside the
		/// assembly.
		/// </summary>
		internal ProcessParameterErrorInfo ErrorInfo { get; set; }

		#endregion

		#region Properties: Public

		/// <summary>
		/// Значение параметра процесса.
		/// </summary>
		public string Value { get; set; }

		/// <summary>
		/// Тип значения параметра процесса.
		/// </summary>
		public Guid DataValueTypeUId { get; set; }

		/// <summary>
		/// Имя параметра процесса.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Источник получения значения параметра процесса.
		/// </summary>
		public ProcessSchemaParameterValueSource Source { get; set; }

		public string InitialValue { get; set; }

		public ProcessSchemaParameterValueSource InitialSource { get; set; }

		public bool MustReadFromParameterStore { get; set; }

		public bool HasCollectionWithOneElement { get; set; }

		public Dictionary<string, string> SubParameterMetaPathSet { get; set; }

		public Dictionary<string, string> ProcessParameterInfoPathes { get; set; }

		public bool IsNotActual { get; set; }

		#endregion

		#region Methods : Private

		/// <summary>
		/// A null Value equals only a null Value; otherwise string Equals is used.
		/// </summary>
		private bool GetIsValueEquals(ProcessParameterInfo other) => 
			Value?.Equals(other.Value) ?? other.Value == null;

		/// <summary>
		/// Uses ProcessParameterErrorInfo's content-based Equals; a null ErrorInfo equals only
		/// null.
		/// </summary>
		private bool GetIsErrorInfoEquals(ProcessParameterErrorInfo other) =>
			ErrorInfo?.Equals(other) ?? other == null;

		#endregion

		#region Methods : Public

		/// <summary>
		/// Comes from object, so it is based on identity and not on the fields that Equals
		/// compares.
		/// </summary>
		public override int GetHashCode() =>
			base.GetHashCode();

		public override bool Equals(object other)
		{
			var otherProcessParameterInfo = other as ProcessParameterInfo;
			if (otherProcessParameterInfo == null) 
			{
				return false;
			}
			// Source is compared with Equals. The initial values, the path dictionaries,
			// MustReadFromParameterStore and IsNotActual do not affect equality.
			return DataValueTypeUId == otherProcessParameterInfo.DataValueTypeUId
				&& Name == otherProcessParameterInfo.Name
				&& Source.Equals(otherProcessParameterInfo.Source)
				&& HasCollectionWithOneElement == otherProcessParameterInfo.HasCollectionWithOneElement
				&& GetIsValueEquals(otherProcessParameterInfo)
				&& GetIsErrorInfoEquals(otherProcessParameterInfo.ErrorInfo);

		}

		public override string ToString()
		{
			// Null Name, Value and ErrorInfo are written as JSON nulls; Source and the initial
			// values are left out.
			JObject jObject = new JObject
			{
				["Name"] = Name == null ? null : JToken.FromObject(Name),
				["Value"] = Value == null ? null : JToken.FromObject(Value),
				["DataValueTypeUId"] = JToken.FromObject(DataValueTypeUId),
				["HasCollectionWithOneElement"] = JToken.FromObject(HasCollectionWithOneElement),
				["ErrorInfo"] = ErrorInfo == null ? null : JToken.FromObject(ErrorInfo)
			};
			return jObject.ToString(Newtonsoft.Json.Formatting.None);
		}

		public ProcessParameterInfo Clone() 
		{
			var clonedInfo = new ProcessParameterInfo {
				DataValueTypeUId = DataValueTypeUId,
				Source = Source,
				InitialSource = InitialSource,
				Value = Value,
				InitialValue = InitialValue,
				Name = Name,
				MustReadFromParameterStore = MustReadFromParameterStore,
				ErrorInfo = (ProcessParameterErrorInfo) ErrorInfo?.Clone(),
				HasCollectionWithOneElement = HasCollectionWithOneElement,
				IsNotActual = IsNotActual
			};
			// Each path dictionary is copied into a new one when present and left null when
			// absent.
			if (SubParameterMetaPathSet != null) 
			{
				clonedInfo.SubParameterMetaPathSet = new Dictionary<string, string>(SubParameterMetaPathSet);
			}
			if (ProcessParameterInfoPathes != null) 
			{
				clonedInfo.ProcessParameterInfoPathes = new Dictionary<string, string>(ProcessParameterInfoPathes);
			}
			return clonedInfo;
		}

		#endregion

	}

}
