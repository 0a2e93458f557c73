	/*
	 * Writes the localizable string and image values of one culture into the SysLocalizableValue
	 * table, scoped to a schema and a package. WriteResources looks up the culture's id in the
	 * cached culture list, deletes the rows already stored for that schema, package and culture,
	 * then adds one row for each value that is not empty. The Insert and Delete queries are built
	 * on first use and kept on the instance. Each later call only resets their parameter values
	 * before executing them.
	 */
	namespace DorraVex.Core.ResourceProviders
	{

		using System;
		using System.Collections.Generic;
		using System.Globalization;
		using System.Linq;
		using DorraVex.Common;
		using DorraVex.Common.Culture;
		using DorraVex.Core.DB;

		/// <summary>
		/// Класс для записи ресурсов в базу данных.
		/// </summary>
		internal class ConfigurationResourceDBWriter : IConfigurationResourceDBWriter
		{

			#region Constants: Private

			#region DataValueType
			private const string MediumTextValueType = "MediumText";
			private const string MaxSizeTextValueType = "MaxSizeText";
			private const string GuidValueType = "Guid";
			private const string IntegerValueType = "Integer";
			private const string DateTimeValueType = "DateTime";
			private const string BinaryValueType = "Binary";
			#endregion

			#region QueryParameters
			/// <summary>
			/// These names link each parameter declared in the Create methods to the
			/// SetParameterValue calls that fill it, so both sides must use the same constant.
			/// </summary>
			private const string IdParameter = "IdParameter";
			private const string ValueParameter = "ValueParameter";
			private const string KeyParameter = "KeyParameter";
			private const string PackageIdParameter = "PackageIdParameter";
			private const string SchemaIdParameter = "SchemaIdParameter";
			private const string CultureIdParameter = "CultureIdParameter";
			private const string ImageDataParameter = "ImageDataParameter";
			private const string ResourceTypeParameter = "ResourceTypeParameter";
			private const string CreatedOnParameter = "CreatedOnParameter";
			private const string CreatedByIdParameter = "CreatedByIdParameter";
			private const string ModifiedOnParameter = "ModifiedOnParameter";
			private const string ModifiedByIdParameter = "ModifiedByIdParameter";
			#endregion

			#endregion

			#region Fields: Private

		#region Prototype Queries

		private readonly IAppCultureProvider _cultureProvider;
		private readonly IQueryExecutor _queryExecutor;
		private readonly ICurrentUserInfo _currentUserInfo;

		#region Query Schema

		/// <summary>
		/// Each prototype query is built once through the matching property below and reused for
		/// every row, so each Execute sees the parameter values set just before it.
		/// </summary>
		private Insert _stringResourceInsert;
		private Insert _imageResourceInsert;
		private Delete _cultureResourcesDelete;

		#endregion

			#endregion

		#region Other

		/// <summary>
		/// The culture list is fetched once and kept for the life of the instance, so cultures the
		/// provider adds later are not seen by GetCultureId.
		/// </summary>
		private IEnumerable<AppCultureInfo> _allCultures;

		#endregion

		#endregion
		#region Constructors: Public

		/// <summary>
		/// All three dependencies are checked for null here, so later methods use them without
		/// checks.
		/// </summary>
		public ConfigurationResourceDBWriter(IAppCultureProvider cultureProvider, IQueryExecutor queryExecutor, ICurrentUserInfo currentUserInfo) {
			ValidateUtilities.CheckArgumentNull(cultureProvider, nameof(cultureProvider));
			ValidateUtilities.CheckArgumentNull(queryExecutor, nameof(queryExecutor));
			ValidateUtilities.CheckArgumentNull(currentUserInfo, nameof(currentUserInfo));
			_cultureProvider = cultureProvider;
			_queryExecutor = queryExecutor;
			_currentUserInfo = currentUserInfo;
		}

		#endregion

			#region Properties: Private

		#region Prototype Queries

		private Insert StringResourceInsert =>
			_stringResourceInsert ?? (_stringResourceInsert = CreateStringResourceInsert());
		private Insert ImageResourceInsert =>
			_imageResourceInsert ?? (_imageResourceInsert = CreateImageResourceInsert());
		private Delete CultureResourcesDelete =>
			_cultureResourcesDelete ?? (_cultureResourcesDelete = CreateCultureResourcesDelete());

		#endregion

		#region Other

		private IEnumerable<AppCultureInfo> AllCultures =>
			_allCultures ?? (_allCultures = _cultureProvider.GetAllCultures());

		#endregion

		#endregion

			#region Methods: Private

		#region Prototype Queries

		/// <summary>
		/// Holds the columns shared by string and image rows. IsChanged is always the constant
		/// true, and every parameter starts as null until InitializeInsertColumns and the insert
		/// methods fill it.
		/// </summary>
		private Insert CreateResourceBaseInsert() {
			return new Insert()
				.Into("SysLocalizableValue")
				.Set("Id", new QueryParameter(IdParameter, null, GuidValueType))
				.Set("CreatedOn", new QueryParameter(CreatedOnParameter, null, DateTimeValueType))
				.Set("CreatedById", new QueryParameter(CreatedByIdParameter, null, GuidValueType))
				.Set("ModifiedOn", new QueryParameter(ModifiedOnParameter, null, DateTimeValueType))
				.Set("ModifiedById", new QueryParameter(ModifiedByIdParameter, null, GuidValueType))
				.Set("SysPackageId", new QueryParameter(PackageIdParameter, null, GuidValueType))
				.Set("SysSchemaId", new QueryParameter(SchemaIdParameter, null, GuidValueType))
				.Set("SysCultureId", new QueryParameter(CultureIdParameter, null, GuidValueType))
				.Set("Key", new QueryParameter(KeyParameter, null, MediumTextValueType))
				.Set("IsChanged", Column.Const(true))
				.Set("ResourceType", new QueryParameter(ResourceTypeParameter, null, IntegerValueType));
		}
		/// <summary>
		/// The Value column is added before InitializeParameters runs, so the query is initialized
		/// with its full column list.
		/// </summary>
		private Insert CreateStringResourceInsert() {
			var result = CreateResourceBaseInsert();
			result.Set("Value", new QueryParameter(ValueParameter, null, MaxSizeTextValueType));
			result.InitializeParameters();
			return result;
		}
		/// <summary>
		/// Same as the string insert, but it adds a binary ImageData column instead of Value.
		/// </summary>
		private Insert CreateImageResourceInsert() {
			var result = CreateResourceBaseInsert();
			result.Set("ImageData", new QueryParameter(ImageDataParameter, null, BinaryValueType));
			result.InitializeParameters();
			return result;
		}
		/// <summary>
		/// A row is removed only when all three ids match, so rows of other cultures for the same
		/// schema and package stay.
		/// </summary>
		private Delete CreateCultureResourcesDelete() {
			var result = new Delete()
				.From("SysLocalizableValue")
				.Where("SysPackageId").IsEqual(new QueryParameter(PackageIdParameter, null, GuidValueType))
				.And("SysSchemaId").IsEqual(new QueryParameter(SchemaIdParameter, null, GuidValueType))
				.And("SysCultureId").IsEqual(new QueryParameter(CultureIdParameter, null, GuidValueType))
				as Delete;
			result.InitializeParameters();
			return result;
		}

		#endregion

		#region Methods: DataBase

		private void DeleteResourcesByCulture(Guid schemaId, Guid packageId, Guid cultureId) {
			CultureResourcesDelete.SetParameterValue(PackageIdParameter, packageId);
			CultureResourcesDelete.SetParameterValue(SchemaIdParameter, schemaId);
			CultureResourcesDelete.SetParameterValue(CultureIdParameter, cultureId);
			_queryExecutor.Execute(CultureResourcesDelete);
		}
		/// <summary>
		/// Each row gets a new Id. CreatedOn and ModifiedOn share one UTC timestamp, and both user
		/// columns hold the current user. Key, the value and ResourceType are left to the caller.
		/// </summary>
		private void InitializeInsertColumns(Insert insert, Guid schemaId, Guid packageId, Guid cultureId) {
			var executionTime = DateTime.UtcNow;
			var currentUserId = _currentUserInfo.UserId;
			insert.SetParameterValue(IdParameter, Guid.NewGuid());
			insert.SetParameterValue(CreatedOnParameter, executionTime);
			insert.SetParameterValue(CreatedByIdParameter, currentUserId);
			insert.SetParameterValue(ModifiedOnParameter, executionTime);
			insert.SetParameterValue(ModifiedByIdParameter, currentUserId);
			insert.SetParameterValue(PackageIdParameter, packageId);
			insert.SetParameterValue(SchemaIdParameter, schemaId);
			insert.SetParameterValue(CultureIdParameter, cultureId);
		}
		private void InsertStringResource(string key, string value, Guid schemaId, Guid packageId, Guid cultureId) {
			InitializeInsertColumns(StringResourceInsert, schemaId, packageId, cultureId);
			StringResourceInsert.SetParameterValue(ValueParameter, value);
			StringResourceInsert.SetParameterValue(KeyParameter, key);
			StringResourceInsert.SetParameterValue(ResourceTypeParameter, (int)LocalizableResourceType.String);
			_queryExecutor.Execute(StringResourceInsert);
		}
		/// <summary>
		/// An Empty content type maps to Image and Svg maps to VectorGraphicsImage. Any other
		/// content type throws UnsupportedTypeException with the type's name.
		/// </summary>
		private LocalizableResourceType ConvertImageContentTypeToResourceType(DorraVexImageContentType contentType) {
			switch (contentType) {
				case DorraVexImageContentType.Empty:
					return LocalizableResourceType.Image;
				case DorraVexImageContentType.Svg:
					return LocalizableResourceType.VectorGraphicsImage;
				default:
					throw new UnsupportedTypeException(contentType.ToString());
			}
		}
		/// <summary>
		/// The byte array and resource type are worked out before any parameter is set. An
		/// unsupported content type therefore throws before the prototype insert is touched.
		/// </summary>
		private void InsertImageResource(string key, DorraVexImage value, Guid schemaId, Guid packageId, Guid cultureId) {
			var resourceValue = value.ToByteArray();
			var resourceType = ConvertImageContentTypeToResourceType(value.ContentType);
			InitializeInsertColumns(ImageResourceInsert, schemaId, packageId, cultureId);
			ImageResourceInsert.SetParameterValue(KeyParameter, key);
			ImageResourceInsert.SetParameterValue(ImageDataParameter, resourceValue);
			ImageResourceInsert.SetParameterValue(ResourceTypeParameter, (int)resourceType);
			_queryExecutor.Execute(ImageResourceInsert);
		}

		#endregion

		#region Methods: Other

		/// <summary>
		/// Casts the resource to LocalizableValue&lt;T&gt; and reads its value for the culture with
		/// shouldRequire set to false. A value rejected by the predicate gives no row. The row key
		/// is ResourceItemName.
		/// </summary>
		private void InsertResource<T>(LocalizableValue resource, CultureInfo culture, Func<T, bool> getIsNotEmptyValue, Action<string, T> insertValue) where T : class {
			var localizableValue = (LocalizableValue<T>)resource;
			var value = localizableValue.GetCultureValue(culture, shouldRequire: false);
			if (getIsNotEmptyValue(value)) {
				var key = localizableValue.ResourceItemName;
				insertValue(key, value);
			}
		}
		/// <summary>
		/// Matches cultures by CultureInfo equality. When nothing matches, FirstOrDefault gives
		/// Guid.Empty, which fails IsNotEmpty. The method then throws CultureNotFoundException with
		/// a localized message naming the culture.
		/// </summary>
		private Guid GetCultureId(CultureInfo culture) {
			var cultureId = (from info in AllCultures
				where culture.Equals(info.CultureInfo)
				select info.Id)
				.FirstOrDefault();
			if (cultureId.IsNotEmpty()) {
				return cultureId;
			}
			var message = string.Format(new LocalizableString("DorraVex.Core",
					"ConfigurationResourceDBWriter.Exception.CanNotGetCultureId"),
				culture.Name);
			throw new CultureNotFoundException(message);
		}

		#endregion

		#endregion

		#region Methods: Public

		/// <summary>
		/// The culture id is resolved before the delete, so an unknown culture throws while the
		/// stored rows are still intact. Example: if a key had a stored value and its new value for
		/// this culture is empty, the delete removes the old row and no new row is inserted.
		/// Resources that are neither LocalizableString nor LocalizableImage are skipped.
		/// </summary>
		public void WriteResources(LocalizableValueCollection resources, CultureInfo culture, Guid baseSchemaId, Guid packageId) {
			ValidateUtilities.CheckArgumentNull(resources, nameof(resources));
			ValidateUtilities.CheckArgumentNull(culture, nameof(culture));
			ValidateUtilities.CheckArgumentEmpty(baseSchemaId, nameof(baseSchemaId));
			ValidateUtilities.CheckArgumentEmpty(packageId, nameof(packageId));
			var cultureId = GetCultureId(culture);
			DeleteResourcesByCulture(baseSchemaId, packageId, cultureId);
			foreach (var resource in resources) {
				if (resource is LocalizableString) {
					// A string counts as empty when it is null or "", and then it gets no row.
					InsertResource<string>(resource, culture, value => value.IsNotNullOrEmpty(), (key, value) => InsertStringResource(key, value, baseSchemaId, packageId, cultureId));
				} else if (resource is LocalizableImage) {
					// An image is skipped only when it is null.
					InsertResource<DorraVexImage>(resource, culture, value => value != null, (key, value) => InsertImageResource(key, value, baseSchemaId, packageId, cultureId));
				}
			}
		}

		#endregion

	}

}
