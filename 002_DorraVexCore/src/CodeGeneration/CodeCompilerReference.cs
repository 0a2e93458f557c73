/*
 * Holds one compiler reference as a name and a path, plus a value that starts as the path and is
 * kept as a string or null. ReadMetaData and WriteMetaData move the name and path through a
 * DataReader or DataWriter under the keys AB1 and AB2, and the GetValue overloads cast the stored
 * value back to the caller's type.
 */
namespace DorraVex.Core.CodeGeneration
{
	using System;
	using DorraVex.Common;
	using System.ComponentModel;

	[DesignModeClass(ResourceManager = "DorraVex.Core")]
	[DesignModeGroup(Name = "General")]
	[DesignModeProperty(Name = "Name", UsageType = DesignModeUsageType.None, MetaPropertyName = "AB1")]
	[DesignModeProperty(Name = "Path", UsageType = DesignModeUsageType.None, MetaPropertyName = "AB2")]
	public class CodeCompilerReference : IMetaDataSerializable
	{
		#region Constants: Private

		/// <summary>
		/// Keys under which Name and Path are written; they match the MetaPropertyName values
		/// declared on the class.
		/// </summary>
		private const string NamePropertyName = "AB1";
		private const string PathPropertyName = "AB2";

		#endregion

		#region Fields: Private

		private string _name;
		private string _path;

		/// <summary>
		/// Parsed value.
		/// </summary>
		private object _value;

		#endregion

		#region Constructors: Public

		public CodeCompilerReference(){
		}

		/// <summary>
		/// The path doubles as the initial value, so GetValue returns the path until Value is set.
		/// </summary>
		public CodeCompilerReference(string path) {
			_path = path;
			_value = path;
		}
		
		public CodeCompilerReference(string name, string path) {
			_name = name;
			_path = path;
			_value = path;
		}

		#endregion

		#region Properties: Public

		public string Name {
            get { return _name; }
        }

		public string Path {
            get { return _path; }
        }

		public Type Type {
            get {
				return typeof(string);
			}
        }

		public object Value {
			get {
				return _value;
			}
			internal set {
				// This is a reference check: the same object, or null replacing null, leaves the
				// value unchanged.
				if (_value == value) {
					return;
				}
				// Any non-string value is turned into text by the string type's converter, e.g. an
				// int 5 is stored as "5"; null is stored as is.
				if (value != null && value.GetType() != Type) {
					var converter = TypeDescriptor.GetConverter(Type);
					_value = converter.ConvertTo(value, Type);
				} else {
					_value = value;
				}
			}
		}

		#endregion
		#region Methods: Public

		public virtual void WriteMetaData(DataWriter writer) {
			writer.WriteValue(NamePropertyName, Name, string.Empty);
			writer.WriteValue(PathPropertyName, Path, string.Empty);
		}

		public virtual void ReadMetaData(DataReader reader) {
			// Reads properties of the current object until the reader reports an empty name;
			// unknown names are passed over by the Read call at the end of each pass.
			while (!string.IsNullOrEmpty(reader.CurrentName)) {
				switch (reader.CurrentName) {
					case NamePropertyName:
						_name = reader.GetStringValue();
						break;
					case PathPropertyName:
						_path = reader.GetStringValue();
						// Value is reset to the path, as the constructors do.
						_value = reader.GetStringValue();
						break;
				}
			reader.Read();
			}
		}

		public T GetValue<T>(T defValue) {
			if (Value == null) {
				return defValue;
			}
			// Throws InvalidCastException when the stored string cannot be cast to T.
			return (T)Value;
		}

		public T GetValue<T>() {
			if (Value == null) {
				// Unlike the overload above, a missing value is an error, and Name goes into the
				// message.
				throw new NullOrEmptyException(string.Format((string)new LocalizableString("DorraVex.Core", "CodeCompilerReference.Exception.Assembly.UnspecifiedValue"), Name));
			}
			return (T)Value;
		}

		#endregion
	}
}
