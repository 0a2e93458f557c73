using System;
using DorraVex.Common;

namespace DorraVex.Core
{

	#region Class: DataValueTypeManagerItem

	/// <summary>
	/// Item of <see cref="DataValueTypeManager" />.
	/// </summary>
	public class DataValueTypeManagerItem : ManagerItem<DataValueType>
	{

		/// <summary>
		/// Manager object.
		/// </summary>
		public override IManager Manager {
			// Stays null until DataValueTypeManager is assigned.
			get {
				return _dataValueTypeManager;
			}
		}
		
		private DataValueTypeManager _dataValueTypeManager;
		
		/// <summary>
		/// Value caption.
		/// </summary>
		public override LocalizableString Caption {
			get;
			set;
		}

		/// <summary>
		/// Value class name.
		/// </summary>
		public string TypeName {
			get;
			set;
		}

		/// <summary>
		/// Data value type manager.
		/// </summary>
		public DataValueTypeManager DataValueTypeManager {
			get {
				return _dataValueTypeManager;
			}
			set {
				_dataValueTypeManager = value;
			}
		}


		/// <summary>
		/// DataValueType's group name.
		/// </summary>
		public string GroupName {
			get;
			set;
		}


		/// <summary>
		/// Flag that shows whether the type can be used to create page parameters
		/// </summary>
		public bool IsPageSchemaParameterType {
			get;
			internal set;
		}

		/// <summary>
		/// Can data value be serialized
		/// </summary>
		public bool IsSerializable {
			get {
				Type type = Type.GetType(TypeName);
				// Reads the manager on every access. This throws if no manager is assigned or if
				// TypeName is not registered with it.
				Type valueType = _dataValueTypeManager.GetDataValueTypeByType(type).ValueType;
				// A value type counts as serializable when it is marked [Serializable] or
				// implements ISerializable.
				return valueType.IsSerializable || valueType.GetInterface("ISerializable") != null;
			}
		}
	}

	#endregion

}
