/*
 * Attaches a DBMetaInfoItemType, and optionally a converter Type, to a property; both values are
 * fixed at construction and exposed only through read-only properties.
 */
using System;
using DorraVex.Core.DB;

namespace DorraVex.Core {

	#region Class: DBMetaTypePropertyAttribute

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class DBMetaTypePropertyAttribute : Attribute
	{
		#region Constructors: Public

		public DBMetaTypePropertyAttribute(DBMetaInfoItemType metaInfoItemType) {
			_metaInfoItemType = metaInfoItemType;
		}

		/// <summary>
		/// TypeConverter stays null when the one-argument constructor is used, and the Type given
		/// here is stored without any checks.
		/// </summary>
		public DBMetaTypePropertyAttribute(DBMetaInfoItemType metaInfoItemType, Type typeConverter) {
			_metaInfoItemType = metaInfoItemType;
			_typeConverter = typeConverter;
		}

		#endregion

		#region Fields: Private

		private DBMetaInfoItemType _metaInfoItemType;
		private Type _typeConverter;
		
		#endregion

		#region Properties: Public

		public DBMetaInfoItemType MetaInfoItemType {
			get {
				return _metaInfoItemType;
			}
		}

		public Type TypeConverter {
			get {
				return _typeConverter;
			}
		}
		
		#endregion
	}

	#endregion

}
