/*
 * Holds one named query value together with its type, direction and owning query. Setting Name
 * runs the SQL injection check and marks the name as not automatic, and equality compares names
 * only, ignoring case. Cloning copies every property, and a Stream value is written into a new
 * MemoryStream so the copy holds its own stream object.
 */
using DorraVex.Common;

namespace DorraVex.Core.DB 
{
    #region Imports

    using System;
    using System.Diagnostics;
    using System.IO;
    using ParameterDirection = DorraVex.Common.ParameterDirection;
	#endregion

	#region Class: QueryParameter

	[DebuggerDisplay("Name={Name};ValueType={ValueType};Value={Value}")]
	public class QueryParameter : ICloneable {

		#region Fields: Private

		private string _name;
		/// <summary>
		/// Stays true until a name is assigned through Name, so the constructors that take no name
		/// leave it true.
		/// </summary>
		private bool _isAutoName = true;

		#endregion

		#region Constructors: Public
		
		public QueryParameter() {}

		public QueryParameter(object value) {
			Value = value;
		}

		public QueryParameter(string name, object value) : this(value) {
			Name = name;
		}

		public QueryParameter(string name, object value, DataValueType valueType) : this(value) {
			Name = name;
			ValueType = valueType;
		}

		public QueryParameter(string name, object value, string valueTypeName) : this(value) {
			Name = name;
			ValueTypeName = valueTypeName;
		}

		/// <summary>
		/// The cast makes the call bind to the single-value constructor, which stores the stream as
		/// Value.
		/// </summary>
		public QueryParameter(string name, Stream streamValue) : this((object)streamValue) {
			Name = name;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// IsAutoName is copied after Name because the Name setter has just set it to false.
		/// Swapping these two lines would lose a source's true flag.
		/// </summary>
		public QueryParameter(QueryParameter source) {
			Name = source.Name;
			IsAutoName = source.IsAutoName;
			IsAutoAdded = source.IsAutoAdded;
			var streamValue = source.Value as Stream;
			if (streamValue == null) {
				Value = source.Value;
			} else {
				Value = new MemoryStream();
				StreamUtilities.Write(streamValue, Value as Stream);
			}
			Direction = source.Direction;
			ParentParametrizedQuery = source.ParentParametrizedQuery;
			ValueType = source.ValueType;
			ValueTypeName = source.ValueTypeName;
		}

		#endregion

		#region Properties: Public

		public string Name {
			get { return _name; }
			// Every assignment, including the one in the copy constructor, passes the injection
			// check and clears IsAutoName.
			set { SqlQuerySecurity.SqlQuerySecurity.CheckSqlInjection(value); IsAutoName = false; _name = value; }
		}
		
		public bool IsAutoName {
			get { return _isAutoName; }
			set { _isAutoName = value; }
		}

		public bool IsAutoAdded { get; set; }

		public object Value { get; set; }

		public DataValueType ValueType { get; set; }

		public string ValueTypeName { get; set; }

		public ParameterDirection Direction { get; set; }

		public IParametrizedQuery ParentParametrizedQuery { get; set; }
		
		#endregion

		#region Methods: Internal

		/// <summary>
		/// Each of these factories builds a parameter with a null value and a type given by name.
		/// Because the name goes through Name, IsAutoName ends up false.
		/// </summary>
		internal static QueryParameter Guid(string name) {
			return new QueryParameter(name, null, "Guid");
		}

		internal static QueryParameter Integer(string name) {
			return new QueryParameter(name, null, "Integer");
		}

		internal static QueryParameter DateTime(string name) {
			return new QueryParameter(name, null, "DateTime");
		}

		internal static QueryParameter Binary(string name) {
			return new QueryParameter(name, null, "Binary");
		}

		internal static QueryParameter Boolean(string name) {
			return new QueryParameter(name, null, "Boolean");
		}

		internal static QueryParameter MaxSizeText(string name) {
			return new QueryParameter(name, null, "MaxSizeText");
		}

		internal static QueryParameter Text(string name) {
			return new QueryParameter(name, null, "Text");
		}

		internal static QueryParameter Float1(string name) {
			return new QueryParameter(name, null, "Float1");
		}

		#endregion

		#region Methods: Public

		public override bool Equals(object obj) {
			var parameter = obj as QueryParameter;
			if (parameter == null) {
				return false;
			}
			// A parameter with a null or empty name equals no parameter, not even itself. Names
			// that differ only in case are equal, so "Id" and "ID" match.
			return !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(parameter.Name) &&
				string.Compare(Name, parameter.Name, StringComparison.OrdinalIgnoreCase) == 0;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}	

		public object Clone() {
			return new QueryParameter(this);
		}
		#endregion

	}

	#endregion

}
