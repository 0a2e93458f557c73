/*
 * Turns an entity schema's metadata into C# source text for a schema class, an entity class and an
 * events-process class. Callers enter through GenerateSources, which renames the resource to the
 * SchemaNameMacros token before base generation, or through WriteSchemaSourceInContext, which
 * writes the schema class header and then WriteSchemaClassBody. The body step fills lists of
 * MethodCollectionItem and PropertyCollectionItem entries whose bodies are lines of generated
 * code, and the inherited Write* helpers emit them into the GeneratorContext. GlobalAppSettings
 * feature flags decide whether the schema class and the embedded process schema class are written,
 * while the entity and events-process classes are written in every body.
 */
namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Reflection;
	using System.Collections;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.Process;
	using DorraVex.Core.Process.Configuration;

	/// <summary>
	/// Generates code for EntitySchema items on top of SchemaCodeGenerator; the static helpers only
	/// build lines and method items and never write to the context, while the instance methods do
	/// the writing.
	/// </summary>
	public class EntitySchemaGenerator : SchemaCodeGenerator<EntitySchema>
	{

		/// <summary>
		/// Both arguments go straight to the base generator; this class keeps no other constructor
		/// state.
		/// </summary>
		public EntitySchemaGenerator(UserConnection userConnection, string namespaceName)
			: base(userConnection, namespaceName)
		{ }

		#region Properties: Public

		/// <summary>
		/// Holds the name of the schema whose body was written last; WriteSchemaClassBody sets it
		/// before emitting anything.
		/// </summary>
		public string EntitySchemaName { get; private set; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Emits one subscription line for each EntitySchemaEvent-typed property of
		/// entitySchema.Events whose handler is flagged as a process event handler. Properties are
		/// found by reflection, so any property of that type is picked up without being listed
		/// here. For a property named Saving the line reads Saving += (s, e) =&gt;
		/// ThrowEvent("&lt;SchemaNameMacros token&gt;Saving", e);.
		/// </summary>
		private static void AddEntityEventSubscribers(Collection<string> methodBody, EntitySchema entitySchema) {
			// A schema without events contributes no subscriptions; the caller still appends the
			// base call afterwards.
			if (!entitySchema.HasEvents) {
				return;
			}
			PropertyInfo[] properties = entitySchema.Events.GetType().GetProperties();
			foreach(PropertyInfo property in properties) {
				if (property.PropertyType != typeof(EntitySchemaEvent))
				{
					continue;
				}
				var entityEvent = ReflectionUtilities.GetPropertyValue(entitySchema.Events, property.Name) as EntitySchemaEvent;
				if (entityEvent.IsProcessEventHandler) {
					methodBody.Add(property.Name + " += (s, e) => ThrowEvent(\"" + CodeGeneration.CodeGenerator.SchemaNameMacros + property.Name + "\", e);");
				}
			}
		}

		/// <summary>
		/// Emits an Initialize&lt;primaryInfoColumnName&gt; override only when the schema's column
		/// in that role has a different UId than the parent's. When the parent has no column in
		/// that role its UId counts as Guid.Empty, so any own column with a real UId gets an
		/// override. Example: PrimaryDisplayColumn resolving to a column named Name yields
		/// PrimaryDisplayColumn = CreateNameColumn(); followed by an add to Columns guarded by
		/// FindByUId, so a column already present is not added twice.
		/// </summary>
		private static void WriteSchemaClassPrimaryInfoColumn(EntitySchema entitySchema, EntitySchema parentEntitySchema,
				ICollection<CodeGenerator.MethodCollectionItem> protectedMethods, string primaryInfoColumnName) {
			// The role is read by property name through reflection, so primaryInfoColumnName must
			// match an EntitySchema property; an unset role returns without output.
			var column = ReflectionUtilities.GetPropertyValue(entitySchema, primaryInfoColumnName) as EntitySchemaColumn;
			if (column == null) {
				return;
			}
			Guid columnUId = column.UId;
			Guid parentColumnUId = (ReflectionUtilities.GetPropertyValue(parentEntitySchema, primaryInfoColumnName) as
					EntitySchemaColumn)?.UId ?? Guid.Empty;
			if (!object.Equals(columnUId, parentColumnUId)) {
				protectedMethods.Add(new CodeGenerator.MethodCollectionItem("Initialize" + primaryInfoColumnName, true, string.Empty, true,
						string.Empty, new Collection<string> {
							string.Format("{0} = Create{1}Column();", primaryInfoColumnName, columnUId.Equals(Guid.Empty) ? "null" : column.Name),
							"if (Columns.FindByUId(" + primaryInfoColumnName + ".UId) == null) {",
							"\tColumns.Add(" + primaryInfoColumnName + ");",
							"}"
					})
				);
			}
		}

		/// <summary>
		/// Appends one Name = value entry to an object initializer being built in methodBody. The
		/// comma goes onto the current last line rather than the new one, so entries are separated
		/// and the last entry never carries a trailing comma; methodBody must therefore already
		/// hold at least one line. Nothing is written when GeneratePropertyValue returns null or
		/// empty.
		/// </summary>
		private static void WriteColumnProperty(EntitySchemaColumn column, PropertyInfo property, IList<string> methodBody) {
			// For a lookup column with no reference schema, the value-name properties are left out
			// entirely.
			if ((property.Name == "ColumnValueName") || (property.Name == "DisplayColumnValueName")) {
				if (column.IsLookupType && GuidUtilities.IsEmpty(column.ReferenceSchemaUId)) {
					return;
				}
			}
			string code = GeneratorUtilities.GeneratePropertyValue(column, property, 4);
			if (!String.IsNullOrEmpty(code)) {
				methodBody[methodBody.Count - 1] += ",";
				methodBody.Add("\t" + property.Name + " = " + code);
			}
		}

		/// <summary>
		/// Adds a DefValue initializer entry when the column has a default value. System values
		/// become a SystemValueManager lookup by name; constant DateTime values become a DateTime
		/// constructor call from year through second, so fractions of a second are not carried
		/// over; any other source is written as a verbatim string literal of its formatted value,
		/// e.g. a source of 5 becomes @"5".
		/// </summary>
		private static void WriteColumnDefaultValue(EntitySchemaColumn column, Collection<string> methodBody) {
			if (!column.HasDefValue) {
				return;
			}
			EntitySchemaColumnDef columnDefValue = column.DefValue;
			string valueSource;
			if (columnDefValue.IsSystemValue) {
				valueSource = "SystemValueManager.GetInstanceByName(@\"" + columnDefValue.SystemValue.Name + "\")";
			} else {
				if (columnDefValue.IsConstantValue && columnDefValue.ValueSource is DateTime) {
					DateTime source = (DateTime)columnDefValue.ValueSource;
					valueSource = string.Format("new DateTime({0}, {1}, {2}, {3}, {4}, {5})",
							source.Year, source.Month, source.Day,
							source.Hour, source.Minute, source.Second);
				} else {
					valueSource = string.Format("@\"{0}\"", columnDefValue.ValueSource);
				}
			}
			// Same comma convention as WriteColumnProperty: the previous entry gets the separator,
			// and the closing brace line of DefValue is left without one so the caller's "};" can
			// follow.
			methodBody[methodBody.Count - 1] += ",";
			methodBody.AddRange(new[] {
				"\tDefValue = new EntitySchemaColumnDef() {",
				string.Format("\t\tSource = EntitySchemaColumnDefSource.{0},", columnDefValue.Source),
				"\t\tValueSource = " + valueSource,
				"\t}"
			});
		}

		/// <summary>
		/// Returns whether column fills one of the twelve primary-info roles of entitySchema. Unset
		/// roles are null entries in the collection and match no non-null column.
		/// </summary>
		private static bool CheckForPrimaryInfoColumn(EntitySchemaColumn column, EntitySchema entitySchema) {
			var primaryInfoColumnsCollection = new Collection<EntitySchemaColumn> {
				entitySchema.PrimaryColumn,
				entitySchema.PrimaryDisplayColumn,
				entitySchema.PrimaryImageColumn,
				entitySchema.PrimaryOrderColumn,
				entitySchema.OwnerColumn,
				entitySchema.OwnerAdminUnitColumn,
				entitySchema.HierarchyColumn,
				entitySchema.CreatedOnColumn,
				entitySchema.CreatedByColumn,
				entitySchema.ModifiedOnColumn,
				entitySchema.ModifiedByColumn,
				entitySchema.MasterRecordColumn
			};
			return primaryInfoColumnsCollection.Contains(column);
		}

		/// <summary>
		/// Fills protectedMethods in three passes: an InitializeColumns body that adds the schema's
		/// own ordinary columns, overrides of Create&lt;Name&gt;Column for parent columns whose
		/// metadata changed here, and a Create&lt;Name&gt;Column factory for every non-inherited
		/// column. The third pass writes the factories that the InitializeColumns and
		/// Initialize&lt;Role&gt; bodies call.
		/// </summary>
		private static void WriteSchemaClassOverrideColumns(EntitySchema entitySchema, EntitySchema parentEntitySchema,
				ICollection<CodeGenerator.MethodCollectionItem> protectedMethods) {
			Collection<string> methodBody = new Collection<string>();
			foreach (EntitySchemaColumn column in entitySchema.Columns) {
				// Own primary-info columns are left out here and handled by the Initialize<Role>
				// methods from WriteSchemaClassPrimaryInfoColumn instead. Each add is guarded by
				// FindByUId so a column already present is not added again.
				if (!column.IsInherited && !CheckForPrimaryInfoColumn(column, entitySchema)) {
					methodBody.Add("if (Columns.FindByUId(" + GeneratorUtilities.GenerateValue(column.UId) + ") == null) {");
					methodBody.Add("\tColumns.Add(Create" + column.Name + "Column());");
					methodBody.Add("}");
				}
			}
			protectedMethods.Add(new CodeGenerator.MethodCollectionItem("InitializeColumns", true, string.Empty, true,
					string.Empty, methodBody));
			// Second pass: for each parent column, decide whether the same-named column here
			// differs enough to need an override of its Create method.
			foreach (EntitySchemaColumn parentColumn in parentEntitySchema.Columns) {
				bool isUpdate = false;
				EntitySchemaColumn column = entitySchema.Columns.FindByName(parentColumn.Name);
				// Skips parent columns with no same-named column here (the null case falls back to
				// true) and columns marked DenyCodeGeneration.
				if (column?.DenyCodeGeneration ?? true) {
					continue;
				}
				var dataValueType = column.DataValueType;
				var parentDataValueType = parentColumn.DataValueType;
				var t = typeof(EntitySchemaColumn);
				// For lookups on both sides, a reference set only in the child forces an override.
				// Changing a reference the parent already set is an error, except when the parent
				// is virtual or the column is this schema's hierarchy column; such differences are
				// left to the property comparison below.
				if (dataValueType.IsLookup && parentDataValueType.IsLookup) {
					if (GuidUtilities.IsEmpty(parentColumn.ReferenceSchemaUId)) {
						if (!GuidUtilities.IsEmpty(column.ReferenceSchemaUId)) {
							isUpdate = true;
						}
					} else {
						if (!parentColumn.ReferenceSchemaUId.Equals(column.ReferenceSchemaUId)
								&& !parentEntitySchema.IsVirtual && (entitySchema.HierarchyColumn != column))
						{
							throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core", "EntitySchemaColumn.Exception.ParentReferenceSchemaUIdChanged"),
									column.Caption);
						}
					}
				}
				// Compares every property marked with MetaTypePropertyAttribute, skipping
				// localizable strings, and the package id when the schema extends its parent; the
				// first unequal value sets isUpdate and ends the loop.
				if (!isUpdate) {
					foreach (var property in t.GetProperties()) {
						if (!(Attribute.GetCustomAttribute(property, typeof(MetaTypePropertyAttribute)) is MetaTypePropertyAttribute)) {
							continue;
						}
						if (property.PropertyType == typeof(LocalizableString)) {
							continue;
						}
						if (entitySchema.ExtendParent && (property.Name == "CreatedInPackageId")) {
							continue;
						}
						// For two lookup columns the value-name properties are judged by reference
						// schema rather than by value: different references force an override,
						// while an equal but empty reference ends the comparison for this column
						// with isUpdate unchanged.
						if ((property.Name == "ColumnValueName") || (property.Name == "DisplayColumnValueName")) {
							if (column.IsLookupType && parentColumn.IsLookupType) {
								if (column.ReferenceSchemaUId != parentColumn.ReferenceSchemaUId) {
									isUpdate = true;
									break;
								}
								if (GuidUtilities.IsEmpty(column.ReferenceSchemaUId)) {
									break;
								}
							}
						}
						object columnValue = ReflectionUtilities.ForceGetValue(property, column, null);
						object parentColumnValue = ReflectionUtilities.ForceGetValue(property, parentColumn, null);
						if (!object.Equals(columnValue, parentColumnValue)) {
							isUpdate = true;
							break;
						}
					}
				}
				// Override body: starts from base.Create<Name>Column() and assigns only the
				// properties that differ from the parent column, then returns the column.
				if (isUpdate) {
					// This assignment changes the live column object, not only the emitted text,
					// so any comparison of ModifiedInSchemaUId below uses this schema's UId.
					column.ModifiedInSchemaUId = entitySchema.UId;
					var columnFuncCollection = new Collection<string> { "EntitySchemaColumn column = base.Create" + column.Name + "Column();" };
					foreach (var property in t.GetProperties()) {
						if (!(Attribute.GetCustomAttribute(property, typeof(MetaTypePropertyAttribute)) is MetaTypePropertyAttribute)) {
							continue;
						}
						if (property.PropertyType == typeof(LocalizableString)) {
							continue;
						}
						// Value names are emitted only when the two lookups reference different
						// schemas.
						if ((property.Name == "ColumnValueName") || (property.Name == "DisplayColumnValueName")) {
							if (column.IsLookupType && parentColumn.IsLookupType && (column.ReferenceSchemaUId != parentColumn.ReferenceSchemaUId)) {
								var columnValue = ReflectionUtilities.ForceGetValue(property, column, null);
								columnFuncCollection.Add("column." + property.Name + " = " + GeneratorUtilities.GenerateValue(columnValue) + ";");
							}
						} else {
							var columnValue = ReflectionUtilities.ForceGetValue(property, column, null);
							var parentColumnValue = ReflectionUtilities.ForceGetValue(property, parentColumn, null);
							if (!object.Equals(columnValue, parentColumnValue)) {
								string valueCode = GeneratorUtilities.GenerateValue(columnValue);
								// A DataValueType is emitted as a DataValueTypeManager lookup by
								// its name instead of the generic generated value.
								if (property.Name == "DataValueType") {
									valueCode = "DataValueTypeManager.GetInstanceByName(\"" + column.DataValueType.Name + "\")";
								}
								columnFuncCollection.Add("column." + property.Name + " = " + valueCode + ";");
							}
						}
					}
					columnFuncCollection.Add("return column;");
					protectedMethods.Add(new CodeGenerator.MethodCollectionItem("Create" + column.Name + "Column", true, "EntitySchemaColumn", string.Empty, false,
							string.Empty, columnFuncCollection));
				}
			}

			// Third pass: one Create<Name>Column factory per non-inherited column, built as a
			// single return new EntitySchemaColumn(...) { ... }; statement.
			Type type = typeof(EntitySchemaColumn);
			foreach (EntitySchemaColumn column in entitySchema.Columns) {
				if (column.IsInherited) {
					continue;
				}

				string dataValueTypeName = "GetInstanceByName(\"" + column.DataValueType.Name + "\")";
				// The UId entry is always the first initializer line, which gives
				// WriteColumnProperty and WriteColumnDefaultValue a prior line to append their
				// commas to.
				methodBody = new Collection<string> { "return new EntitySchemaColumn(this, DataValueTypeManager." + dataValueTypeName + ") {",
					"\tUId = " + GeneratorUtilities.GenerateValue(column.UId)
				};
				WriteColumnProperty(column, type.GetProperty("Name"), methodBody);
				// Only the reference property matching the column kind is written: the schema UId
				// for lookups, the value-list schema UId for value lists.
				if (column.IsLookupType) {
					WriteColumnProperty(column, type.GetProperty("ReferenceSchemaUId"), methodBody);
				} else if (column.IsValueListType) {
					WriteColumnProperty(column, type.GetProperty("ReferenceValueListSchemaUId"), methodBody);
				}
				// Written in this fixed order after Name and the reference; each is dropped when
				// GeneratePropertyValue yields nothing for it.
				var propertyNames = new [] {
					"RequirementType",
					"IsVirtual",
					"IsValueCloneable",
					"IsIndexed",
					"ReferenceEnumType",
					"IsWeakReference",
					"IsCascade",
					"UsageType",
					"CreatedInSchemaUId",
					"ModifiedInSchemaUId",
					"CreatedInPackageId",
					"IsMultiLineText",
					"IsSimpleLookup",
					"IsTrackChangesInDB",
					"IsLocalizable"
				};
				foreach (var propertyName in propertyNames) {
					WriteColumnProperty(column, type.GetProperty(propertyName), methodBody);
				}
				WriteColumnDefaultValue(column, methodBody);
				methodBody.Add("};");

				protectedMethods.Add(new CodeGenerator.MethodCollectionItem("Create" + column.Name + "Column", "EntitySchemaColumn", string.Empty, false,
						string.Empty, methodBody));
			}
		}

		/// <summary>
		/// Builds InitializeProperties from the schema-level settings, then hands each of the
		/// twelve primary-info roles to WriteSchemaClassPrimaryInfoColumn, which may add an
		/// Initialize&lt;Role&gt; override per role.
		/// </summary>
		private static void WriteSchemaClassPrimaryInfo(SchemaCodeGeneratorResource<EntitySchema> resource, EntitySchema entitySchema,
				EntitySchema parentEntitySchema, ICollection<CodeGenerator.MethodCollectionItem> protectedMethods) {
			Collection<string> methodBody = new Collection<string>();
			// UId is written only for a schema that does not extend its parent; RealUId, Name and
			// the other settings below are written in both cases.
			if (!entitySchema.ExtendParent) {
				methodBody.Add("UId = " + GeneratorUtilities.GenerateValue(entitySchema.UId) + ";");
			}
			methodBody.AddRange(new Collection<string> {
				"RealUId = " + GeneratorUtilities.GenerateValue(entitySchema.RealUId) + ";",
				"Name = \"" + resource.Name + "\";",
				"ParentSchemaUId = " + GeneratorUtilities.GenerateValue(entitySchema.ParentSchemaUId) + ";",
				"ExtendParent = " + GeneratorUtilities.GenerateValue(entitySchema.ExtendParent) + ";",
				"CreatedInPackageId = " + GeneratorUtilities.GenerateValue(entitySchema.CreatedInPackageId) + ";",
				"IsDBView = " + GeneratorUtilities.GenerateValue(entitySchema.IsDBView) + ";",
				"UseDenyRecordRights = " + GeneratorUtilities.GenerateValue(entitySchema.UseDenyRecordRights) + ";"
			});
			// UseRecordDeactivation is emitted only while the global setting is on; the optional
			// schema names that follow are emitted only when non-empty.
			if (GlobalAppSettings.UseRecordDeactivation) {
				methodBody.Add("UseRecordDeactivation = " + GeneratorUtilities.GenerateValue(entitySchema.UseRecordDeactivation) + ";");
			}
			if (!StringUtilities.IsNullOrEmpty(entitySchema.TrackChangesSchemaName)) {
				methodBody.Add(string.Format("TrackChangesSchemaName = {0};", GeneratorUtilities.GenerateValue(entitySchema.TrackChangesSchemaName)));
			}
			if (!StringUtilities.IsNullOrEmpty(entitySchema.RightSchemaName)) {
				methodBody.Add(string.Format("RightSchemaName = {0};", GeneratorUtilities.GenerateValue(entitySchema.RightSchemaName)));
			}
			if (!StringUtilities.IsNullOrEmpty(entitySchema.DesignLocalizationSchemaName)) {
				methodBody.Add(string.Format("DesignLocalizationSchemaName = {0};", GeneratorUtilities.GenerateValue(entitySchema.DesignLocalizationSchemaName)));
			}
			foreach (Guid referenceSchemaUId in entitySchema.ReferenceSchemaUIds) {
				methodBody.Add(string.Format("ReferenceSchemaUIds.Add({0});", GeneratorUtilities.GenerateValue(referenceSchemaUId)));
			}
			protectedMethods.Add(new CodeGenerator.MethodCollectionItem("InitializeProperties", true, string.Empty, true,
					string.Empty, methodBody));
			// These names must match EntitySchema property names, since
			// WriteSchemaClassPrimaryInfoColumn reads them by reflection and builds the emitted
			// method names from them; the list mirrors the roles in CheckForPrimaryInfoColumn.
			var primaryInfoColumnNames = new[] {
				"PrimaryColumn",
				"PrimaryDisplayColumn",
				"PrimaryImageColumn",
				"PrimaryOrderColumn",
				"OwnerColumn",
				"OwnerAdminUnitColumn",
				"HierarchyColumn",
				"CreatedOnColumn",
				"CreatedByColumn",
				"ModifiedOnColumn",
				"ModifiedByColumn",
				"MasterRecordColumn"
			};
			foreach (var primaryInfoColumnName in primaryInfoColumnNames) {
				WriteSchemaClassPrimaryInfoColumn(entitySchema, parentEntitySchema, protectedMethods, primaryInfoColumnName);
			}
		}

		/// <summary>
		/// Name of the generated events-process class: the SchemaNameMacros token followed by
		/// EventsProcess. It is reused as a class name, in constructor calls and as the base of the
		/// schema factory name.
		/// </summary>
		private static string GetEventsProcessSchemaName() {
			return CodeGenerator.SchemaNameMacros + "EventsProcess";
		}

		/// <summary>
		/// Writes the generic events-process class through an EntitySchemaProcessGenerator, with
		/// TEntity constrained to the entity class name. Its base is the default embedded process
		/// class when the process's parent, or the default process schema if it has none, is the
		/// default embedded schema; otherwise it is the parent entity's
		/// EventsProcess&lt;TEntity&gt; in the entity manager's namespace. The parent constraint is
		/// Entity when the process has no parent schema.
		/// </summary>
		private void WriteEventProcessCode(GeneratorContext context, SchemaCodeGeneratorResource<EntitySchema> resource) {
			EntitySchema entitySchema = resource.Item;
			var processSchema = entitySchema.EventsProcessSchema;
			// Every entity body reaches this method, so an entity schema without an events process
			// schema fails here with a localized message.
			if (processSchema == null) {
				throw new NullReferenceException(string.Format(new LocalizableString("DorraVex.Core", "EntitySchema.Exception.Unspecified.EventsProcessSchemaIsNull"),
						entitySchema.Name));
			}
			var processGenerator = new EntitySchemaProcessGenerator(this.UserConnection, ProcessSchemaManager.Namespace);
			// The nested generator takes this generator's NetStandard compatibility flag so both
			// classes are written in the same mode.
			processGenerator.IsNetStandardIncompatible = IsNetStandardIncompatible;
			string processParentSchema;
			string processParentFullSchemaName;
			ProcessSchema processParentProcessSchema = processSchema.ParentSchema ?? ProcessSchemaManager.DefSchema;
			EmbeddedProcessSchema defEmbeddedProcessSchema = ProcessSchemaManager.DefEmbeddedProcessSchema;
			if (defEmbeddedProcessSchema.UId == processParentProcessSchema.UId) {
				processParentSchema = defEmbeddedProcessSchema.Name;
				processParentFullSchemaName = ProcessSchemaManager.GetType().Namespace + "." + processParentSchema;
			} else {
				processParentSchema = CodeGenerator.ParentSchemaNameMacros + "EventsProcess" + "<TEntity>";
				processParentFullSchemaName = entitySchema.EntitySchemaManager.Namespace + "." + processParentSchema;
			}
			processGenerator.WriteProcessCode(context, new SchemaCodeGeneratorResource<ProcessSchema> {
				Item = processSchema,
				Name = GetEventsProcessSchemaName(),
				ParentName = processParentSchema,
				ParentFullName = processParentFullSchemaName,
				IsGeneric = true,
				IsPartial = GlobalAppSettings.FeatureUseNewEmbeddedProcessDesigner,
				GenericConstraint = resource.Name,
				ParentGenericConstraint = (processSchema.ParentSchema == null) ? "Entity" : resource.ParentName,
				GenericTypeParameter = "TEntity"
			}, GeneratorTokenVisibility.Public);
		}

		/// <summary>
		/// Three constructors for the schema class: one from an EntitySchemaManager with an
		/// explicit empty body, a copy constructor taking isShallowClone, and a plain copy
		/// constructor, each with the argument names to pass on as its third value.
		/// </summary>
		private Collection<CodeGenerator.BaseMethodCollectionItem> GetConstructorCollection(string schemaName) {
			return new Collection<CodeGenerator.BaseMethodCollectionItem> {
				new CodeGenerator.BaseMethodCollectionItem("EntitySchemaManager entitySchemaManager", true, "entitySchemaManager",
						new Collection<string>()),
				new CodeGenerator.BaseMethodCollectionItem(schemaName + " source, bool isShallowClone", true, "source, isShallowClone"),
				new CodeGenerator.BaseMethodCollectionItem(schemaName + " source", true, "source")
			};
		}

		/// <summary>
		/// Writes the entity class: constructors, typed column properties, the embedded-process
		/// factory, then protected, public and extra method groups. The UserConnection constructor
		/// sets SchemaName to the resource name, and Clone calls the copy constructor. The parent
		/// schema falls back to a lookup by resource.ParentName when the schema has no ParentSchema
		/// object.
		/// </summary>
		private void WriteEntityCode(GeneratorContext context, SchemaCodeGeneratorResource<EntitySchema> resource) {
			EntitySchema entitySchema = resource.Item;
			EntitySchema parentEntitySchema = entitySchema.ParentSchema ?? entitySchema.EntitySchemaManager.GetInstanceByName(resource.ParentName);
			WriteClassRegion(context, resource.Name, GeneratorTokenVisibility.Public);
			WriteClassName(context, resource.Name, resource.ParentFullName, false, resource.IsGeneric, resource.GenericTypeParameter,
					resource.GenericConstraint, GeneratorTokenVisibility.Public,
					GetDocumentationSection(resource.Item.Caption, resource.Item.Description));
			string builderCode = "SchemaName = \"" + resource.Name + "\";";
			Collection<string> methodBodyWithUserConnection = new Collection<string> { builderCode };
			Collection<string> methodBodyWithSource = new Collection<string>();
			WriteConstructorCollection(context, resource.Name, GeneratorTokenVisibility.Public, new Collection<CodeGenerator.BaseMethodCollectionItem> {
				new CodeGenerator.BaseMethodCollectionItem("UserConnection userConnection", true, "userConnection", methodBodyWithUserConnection),
				new CodeGenerator.BaseMethodCollectionItem(resource.Name + " source", true, "source", methodBodyWithSource)
			});
			WriteEntityColumns(context, entitySchema);
			WriteEntityEmbeddedProcessMethods(context, entitySchema);
			Collection<CodeGenerator.MethodCollectionItem> protectedMethodCollection =
				new Collection<CodeGenerator.MethodCollectionItem>();
			Collection<CodeGenerator.MethodCollectionItem> publicMethodCollection = new Collection<CodeGenerator.MethodCollectionItem> {
				new CodeGenerator.MethodCollectionItem("Clone", true, "object", string.Empty, false, string.Empty, new Collection<string>{
					"return new " + resource.Name + "(this);"
				})
			};
			// InitializeThrowEvents subscribes the process-handled events first and calls the base
			// method last.
			var initThrowEventBody = new Collection<string>();
			AddEntityEventSubscribers(initThrowEventBody, entitySchema);
			initThrowEventBody.Add("base.InitializeThrowEvents();");
			protectedMethodCollection.Add(new CodeGenerator.MethodCollectionItem("InitializeThrowEvents", true, string.Empty, false,
					string.Empty, initThrowEventBody));
			Collection<CodeGenerator.MethodCollectionItem> privateMethodCollection = new Collection<CodeGenerator.MethodCollectionItem>();
			// AddSchemaMethods adds to the public and private groups, and each group is written
			// only when it holds items.
			AddSchemaMethods(entitySchema, parentEntitySchema, publicMethodCollection, privateMethodCollection);
			if (protectedMethodCollection.Count > 0) {
				WriteMethodCollection(context, GeneratorTokenVisibility.Protected, protectedMethodCollection);
			}
			if (publicMethodCollection.Count > 0) {
				WriteMethodCollection(context, GeneratorTokenVisibility.Public, publicMethodCollection);
			}
			if (privateMethodCollection.Count > 0) {
				WriteCustomRegion(context, RegionTokenType.Methods);
				WriteMethodCollection(context, GeneratorTokenVisibility.Public, privateMethodCollection, false);
			}
		}

		/// <summary>
		/// Emits one public property per column that needs code: a plain typed accessor, a nullable
		/// value-list accessor, or for lookups an id property, a display property and a lazily
		/// loaded typed entity property. Columns marked DenyCodeGeneration and binary columns get
		/// none.
		/// </summary>
		private void WriteEntityColumns(GeneratorContext context, EntitySchema entitySchema) {
			if (entitySchema.Columns.Count <= 0) {
				return;
			}
			Collection<CodeGenerator.PropertyCollectionItem> propertyCollection =
					new Collection<CodeGenerator.PropertyCollectionItem>();
			foreach (EntitySchemaColumn column in entitySchema.Columns) {
				string columnName = column.Name;
				DataValueType dataValueType = column.DataValueType;
				if (column.DenyCodeGeneration || dataValueType.IsBinary) {
					continue;
				}

				// Inherited columns are skipped; the one exception re-emitted here is a lookup
				// inherited from a virtual parent whose ancestor column has no resolved reference
				// schema.
				if (column.IsInherited) {
					EntitySchemaColumn ancestorColumn = entitySchema.ParentSchema.Columns.FindByUId(column.UId);
					if ((ancestorColumn == null) || !column.IsLookupType || !entitySchema.ParentSchema.IsVirtual ||
							(ancestorColumn.ReferenceSchema != null)) {
						continue;
					}
				}

				// A self-reference uses this schema directly; otherwise the reference is loaded
				// from metadata by UId, and an empty UId leaves it null. The result is stored on
				// the column object itself.
				if (column.IsLookupType) {
					if (column.ReferenceSchemaUId == entitySchema.UId) {
						column.ReferenceSchema = entitySchema;
					} else {
						column.ReferenceSchema = GuidUtilities.IsEmpty(column.ReferenceSchemaUId) ? null :
							entitySchema.EntitySchemaManager.GetItemFromMetaData(column.ReferenceSchemaUId, this.UserConnection).Instance;
					}
					var referenceSchema = column.ReferenceSchema;
					if (referenceSchema == null) {
						// A missing reference is an error only for non-virtual schemas; a virtual
						// schema just gets no properties for that column.
						if (!entitySchema.IsVirtual) {
							throw new NullOrEmptyException(new LocalizableString("DorraVex.Core", "EntitySchema.Exception.Unspecified.LookupReference"),
									column.Caption);
						}
					} else {
						EntitySchemaColumn referencePrimaryColumn = referenceSchema.PrimaryColumn;
						if (referencePrimaryColumn == null) {
							throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core", "EntitySchema.Exception.Unspecified.PrimaryColumn"),
									referenceSchema.Caption);
						}
						// Example: column Account referencing a schema whose primary column is Id
						// gives property AccountId reading and writing column value "AccountId";
						// the setter also clears the cached _account so the typed property
						// reloads.
						Collection<string> methodBodyGet = new Collection<string> { "return GetTypedColumnValue<Guid>(\"" + columnName
								+ referencePrimaryColumn.Name + "\");" };
						Collection<string> methodBodySet = new Collection<string> { "SetColumnValue(\"" + columnName
								+ referencePrimaryColumn.Name + "\", value);", "_" + StringUtilities.ToLowerCamelCase(columnName) + " = null;" };
						propertyCollection.Add(new CodeGenerator.PropertyCollectionItem(columnName + referencePrimaryColumn.Name,
								GeneratorUtilities.GenerateTypeAlias(dataValueType.ValueType), methodBodyGet, methodBodySet,
								GetExcludeDocumentationSection()));
						// Display property, e.g. AccountName: the setter writes the column value
						// and, when the typed entity is already cached, updates its display
						// property as well.
						EntitySchemaColumn referenceDisplayColumn = referenceSchema.PrimaryDisplayColumn;
						if (referenceDisplayColumn != null) {
							propertyCollection.Add(new CodeGenerator.PropertyCollectionItem(columnName + referenceDisplayColumn.Name,
									GeneratorUtilities.GenerateTypeAlias(column.DisplayValueType), new Collection<string> {
								string.Format("return GetTypedColumnValue<{0}>(\"{1}{2}\");",
										GeneratorUtilities.GenerateTypeAlias(column.DisplayValueType), columnName, referenceDisplayColumn.Name)
							}, new Collection<string> {
								"SetColumnValue(\"" + columnName + referenceDisplayColumn.Name + "\", value);",
								"if (_" + StringUtilities.ToLowerCamelCase(columnName) + " != null) {",
								"\t_" + StringUtilities.ToLowerCamelCase(columnName) + "." + referenceDisplayColumn.Name + " = value;",
								"}"
							}, GetExcludeDocumentationSection()));
						}
						// Typed property named after the column and typed as the reference schema
						// item name, backed by a field such as _account; the getter fills it from
						// LookupColumnEntities on first use, and the as cast yields null for an
						// entity of another type.
						var referenceSchemaItem = entitySchema.EntitySchemaManager.GetItemByUId(column.ReferenceSchemaUId);
						var typedKey = new CodeGenerator.FieldToken("_" + StringUtilities.ToLowerCamelCase(columnName), referenceSchemaItem.Name);
						propertyCollection.Add(new CodeGenerator.PropertyCollectionItem(columnName, referenceSchemaItem.Name, new Collection<string> {
							"return _" + StringUtilities.ToLowerCamelCase(columnName) + " ??", $"\t(_{StringUtilities.ToLowerCamelCase(columnName)} = LookupColumnEntities.GetEntity(\"{columnName}\") as {referenceSchemaItem.Name});"
						}, typedKey, GetDocumentationSection(column.Caption, column.Description)));
					}
				} else if (column.IsValueListType) {
					// A value-list column must resolve its schema item by UId, otherwise
					// generation stops with a localized error. The property type is the item name
					// made nullable.
					ISchemaManagerItem<ValueListSchema> valueListSchemaItem = column.ValueListSchemaManager.FindItemByUId(column.ReferenceValueListSchemaUId);
					if (valueListSchemaItem == null) {
						throw new NullOrEmptyException(new LocalizableString("DorraVex.Core", "EntitySchema.Exception.Unspecified.ValueListReference"),
								column.Caption);
					}
					string typeName = valueListSchemaItem.Name;
					propertyCollection.Add(new CodeGenerator.PropertyCollectionItem(columnName, typeName + "?", new Collection<string> {
						"return GetTypedColumnValue<" + typeName + ">(\"" + columnName + "\");"
					}, new Collection<string> { "SetColumnValue(\"" + columnName + "\", value);" }, GetDocumentationSection(column.Caption, column.Description)));
				} else {
					propertyCollection.Add(new CodeGenerator.PropertyCollectionItem(columnName, GeneratorUtilities.GenerateTypeAlias(dataValueType.ValueType),
							new Collection<string> { string.Format("return {0};", string.Format("GetTypedColumnValue<{0}>(\"{1}\")",
								GeneratorUtilities.GenerateTypeAlias(dataValueType.ValueType), columnName)) }, new Collection<string> {
						"SetColumnValue(\"" + columnName + "\", value);" }, GetDocumentationSection(column.Caption, column.Description)));
				}
			}
			if (propertyCollection.Count > 0) {
				WritePropertyCollection(context, GeneratorTokenVisibility.Public, propertyCollection);
			}
		}

		/// <summary>
		/// Adds the protected InitializeEmbeddedProcess override only for schemas with an events
		/// process; it creates the events-process class with the entity's UserConnection and binds
		/// its Entity to this instance.
		/// </summary>
		private void WriteEntityEmbeddedProcessMethods(GeneratorContext context, EntitySchema entitySchema) {
			if (entitySchema.EventsProcessSchema == null) {
				return;
			}
			Collection<string> methodBodyProcessProperty = new Collection<string>();
			var methodCollection = new Collection<CodeGenerator.MethodCollectionItem> {
				new CodeGenerator.MethodCollectionItem("InitializeEmbeddedProcess", true, "Process", string.Empty, false,
						string.Empty, methodBodyProcessProperty)
			};
			methodBodyProcessProperty.Add("var process = new " + GetEventsProcessSchemaName() + "(UserConnection);");
			methodBodyProcessProperty.Add("process.Entity = this;");
			methodBodyProcessProperty.Add("return process;");
			WriteMethodCollection(context, GeneratorTokenVisibility.Protected, methodCollection);
		}

		/// <summary>
		/// Writes one private Create&lt;IndexName&gt;Index factory per index; InitializeIndexes in
		/// GenerateSchemaCode calls them by the same names. Boolean flags are lowered, giving the
		/// C# literals true and false. Each index column becomes a local named from its column's
		/// ColumnValueName, e.g. ContactId gives contactIdIndexColumn, which is then added to
		/// index.Columns.
		/// </summary>
		private void WriteSchemaClassIndexes(GeneratorContext context, EntitySchema entitySchema) {
			if (entitySchema.Indexes.Count <= 0) {
				return;
			}
			Collection<CodeGenerator.MethodCollectionItem> methodCollection = new Collection<CodeGenerator.MethodCollectionItem>();
			foreach (EntitySchemaIndex index in entitySchema.Indexes) {
				var methodBody = new Collection<string> {
					"EntitySchemaIndex index = new EntitySchemaIndex() {",
					"\tIsAutoName = " + index.IsAutoName.ToString().ToLower() + ",",
					"\tIsClustered = " + index.IsClustered.ToString().ToLower() + ",",
					"\tIsUnique = " + index.IsUnique.ToString().ToLower(),
					"};",
					"index.UId = " + GeneratorUtilities.GenerateValue(index.UId) + ";",
					"index.Name = \"" + index.Name + "\";",
					"index.CreatedInSchemaUId = " + GeneratorUtilities.GenerateValue(index.CreatedInSchemaUId) + ";",
					"index.ModifiedInSchemaUId = " + GeneratorUtilities.GenerateValue(index.ModifiedInSchemaUId) + ";",
					"index.CreatedInPackageId = " + GeneratorUtilities.GenerateValue(index.CreatedInPackageId) + ";",
				};
				foreach (EntitySchemaIndexColumn indexColumn in index.Columns) {
					methodBody.Add(string.Format("EntitySchemaIndexColumn {0}IndexColumn = new EntitySchemaIndexColumn() {{",
							StringUtilities.ToLowerCamelCase(indexColumn.Column.ColumnValueName)));
					methodBody.Add("\tUId = " + GeneratorUtilities.GenerateValue(indexColumn.UId) + ",");
					methodBody.Add("\tColumnUId = " + GeneratorUtilities.GenerateValue(indexColumn.Column.UId) + ",");
					methodBody.Add("\tCreatedInSchemaUId = " + GeneratorUtilities.GenerateValue(indexColumn.CreatedInSchemaUId) + ",");
					methodBody.Add("\tModifiedInSchemaUId = " + GeneratorUtilities.GenerateValue(indexColumn.ModifiedInSchemaUId) + ",");
					methodBody.Add("\tCreatedInPackageId = " + GeneratorUtilities.GenerateValue(indexColumn.CreatedInPackageId) + ",");
					methodBody.Add("\tOrderDirection = OrderDirectionStrict." + indexColumn.OrderDirection);
					methodBody.Add("};");
					methodBody.Add("index.Columns.Add(" + StringUtilities.ToLowerCamelCase(indexColumn.Column.ColumnValueName) + "IndexColumn);");
				}
				methodBody.Add("return index;");
				methodCollection.Add(new CodeGenerator.MethodCollectionItem("Create" + index.Name + "Index", "EntitySchemaIndex", string.Empty, false,
						string.Empty, methodBody));
			}
			if (methodCollection.Count > 0) {
				WriteMethodCollection(context, GeneratorTokenVisibility.Private, methodCollection);
			}
		}

		/// <summary>
		/// Writes the schema class body in order: constructors, index factories, then protected
		/// initializers (properties and primary-info roles, columns, extra schema methods, indexes,
		/// events-process schema), then public factories. CreateEntity sets the new entity's Schema
		/// to this instance, and CloneShallow passes true to the isShallowClone constructor.
		/// </summary>
		private void GenerateSchemaCode(GeneratorContext context, SchemaCodeGeneratorResource<EntitySchema> resource, EntitySchema entitySchema) {
			EntitySchema parentEntitySchema = entitySchema.ParentSchema ?? entitySchema.EntitySchemaManager.GetInstanceByName(resource.ParentName);
			WriteConstructorCollection(context, resource.SchemaName, GeneratorTokenVisibility.Public, GetConstructorCollection(resource.SchemaName));
			WriteSchemaClassIndexes(context, entitySchema);
			Collection<CodeGenerator.MethodCollectionItem> protectedMethodCollection =
					new Collection<CodeGenerator.MethodCollectionItem>();
			WriteSchemaClassPrimaryInfo(resource, entitySchema, parentEntitySchema, protectedMethodCollection);
			WriteSchemaClassOverrideColumns(entitySchema, parentEntitySchema, protectedMethodCollection);
			AddSchemaClassMethods(entitySchema, parentEntitySchema, protectedMethodCollection);
			// InitializeIndexes is emitted only when indexes exist; it calls the factories already
			// written by WriteSchemaClassIndexes.
			if (entitySchema.Indexes.Count > 0) {
				Collection<string> methodBody = new Collection<string>();
				foreach (var index in entitySchema.Indexes) {
					methodBody.Add("Indexes.Add(Create" + index.Name + "Index());");
				}
				protectedMethodCollection.Add(new CodeGenerator.MethodCollectionItem("InitializeIndexes", true, string.Empty, true, string.Empty,
						methodBody));
			}
			AddEntitySchemaEventsProcessMethods(entitySchema, protectedMethodCollection);
			WriteMethodCollection(context, GeneratorTokenVisibility.Protected, protectedMethodCollection);
			Collection<CodeGenerator.MethodCollectionItem> publicMethodCollection = new Collection<CodeGenerator.MethodCollectionItem> {
				new CodeGenerator.MethodCollectionItem("CreateEntity", true, "Entity", "UserConnection userConnection", false, string.Empty,
						new Collection<string> { "return new " + resource.Name + "(userConnection) {Schema = this};" }),
				new CodeGenerator.MethodCollectionItem("CreateEventsProcess", true, "EmbeddedProcess", "UserConnection userConnection", false, string.Empty,
						new Collection<string> { "return new " + GetEventsProcessSchemaName() + "(userConnection);" }),
				new CodeGenerator.MethodCollectionItem("Clone", true, "object", string.Empty, false, string.Empty, new Collection<string>{
					"return new " + resource.SchemaName + "(this);"
				}),
				new CodeGenerator.MethodCollectionItem("CloneShallow", true, "EntitySchema", string.Empty, false, string.Empty, new Collection<string>{
					"return new " + resource.SchemaName + "(this, true);"
				})
			};
			// GetParentRealUIds is built from the schema's RealUId and joins the public group
			// before it is written.
			AddGetParentRealUIdsMethod(publicMethodCollection, entitySchema.RealUId);
			WriteMethodCollection(context, GeneratorTokenVisibility.Public, publicMethodCollection);
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The schema class source file name gets a Schema suffix; without an explicit name it
		/// starts from resource.SourceName, which GenerateSources set to the original schema name.
		/// </summary>
		protected override void GenerateSchemaSource(SchemaCodeGeneratorResource<EntitySchema> resource, EntityCollection sourceCollection,
				string sourceFileName = null) {
			var schemaCodeGeneratorResource = sourceFileName ?? resource.SourceName;
			base.GenerateSchemaSource(resource, sourceCollection, schemaCodeGeneratorResource + "Schema");
		}

		/// <summary>
		/// Adds an extra source holding the events process's user-defined code, named from
		/// SourceName plus the configured output extension; nothing is added when there is no user
		/// code. The events process is cast directly to EmbeddedProcessSchema.
		/// </summary>
		protected override void GenerateAdditionalSources(SchemaCodeGeneratorResource<EntitySchema> resource, EntityCollection sources) {
			var eventsProcess = (EmbeddedProcessSchema)resource.Item.EventsProcessSchema;
			if (!eventsProcess.HasUserDefinedCode) {
				return;
			}
			string processSchemaName = resource.SourceName + SchemaSourceConfiguration.OutputExtension;
			var processSource = CreateSysSchemaSource(resource);
			processSource.Name = processSchemaName;
			string userCode = eventsProcess.ForceGetUserDefinedCode();
			processSource.SetStreamValue("Source", userCode.ToStream());
			sources.Add(processSource);
		}

		/// <summary>
		/// Writes the embedded events-process schema class through the schema manager's process
		/// generator. The base is the default embedded process schema when the process has no
		/// parent or its parent is the default process schema; otherwise it is the parent's
		/// non-generic EventsProcess class in this generator's namespace.
		/// </summary>
		protected override void WriteInternalProcessSchemaInContext(ProcessBasedSchema schema, GeneratorContext context) {
			ProcessSchemaGenerator processGenerator = schema.SchemaManager.GetProcessSchemaGenerator(this.UserConnection);
			var eventsProcess = schema.EventsProcessSchema;
			var parentSchema = eventsProcess.ParentSchema;
			string processParentSchema;
			string processParentFullSchemaName;
			if ((parentSchema == null) || parentSchema.UId.Equals(ProcessSchemaManager.DefSchema.UId)) {
				processParentSchema = ProcessSchemaManager.DefEmbeddedProcessSchema.Name;
				processParentFullSchemaName = ProcessSchemaManager.DefEmbeddedProcessSchema.GetType().Namespace + "." + processParentSchema;
			} else {
				processParentSchema = CodeGenerator.ParentSchemaNameMacros + "EventsProcess";
				processParentFullSchemaName = Namespace + "." + processParentSchema;
			}
			SchemaCodeGeneratorResource<ProcessSchema> sourceParameters = new SchemaCodeGeneratorResource<ProcessSchema>() {
				Item = eventsProcess,
				Name = GetEventsProcessSchemaName(),
				ParentName = processParentSchema,
				ParentFullName = processParentFullSchemaName,
			};
			processGenerator.WriteSchemaSourceInContext(sourceParameters, context, GeneratorTokenVisibility.Public);
		}

		/// <summary>
		/// Virtual schemas get an IsVirtual attribute after the base attributes.
		/// </summary>
		protected override void WriteSchemaClassAttributes(GeneratorContext context, EntitySchema schema) {
			base.WriteSchemaClassAttributes(context, schema);
			if (schema.IsVirtual) {
				WriteAttribute(context, "IsVirtual");
			}
		}

		/// <summary>
		/// The header carries no documentation section; WriteSchemaSourceInContext writes the
		/// documentation separately just before it.
		/// </summary>
		protected override void WriteSchemaClassName(GeneratorContext context, SchemaCodeGeneratorResource<EntitySchema> resource,
				GeneratorTokenVisibility sourceVisibility) {
			WriteClassName(context, resource.SchemaName, resource.ParentSchemaFullName, false, resource.IsGeneric, resource.GenericTypeParameter,
					resource.GenericConstraint, sourceVisibility, null);
		}

		/// <summary>
		/// EntitySchemaName is set first, the schema class contents follow only when the feature
		/// flag allows, then the entity and events-process classes. Since WriteEventProcessCode
		/// runs unconditionally, a schema reaching this point must have an events process schema.
		/// </summary>
		protected override void WriteSchemaClassBody(GeneratorContext context, SchemaCodeGeneratorResource<EntitySchema> resource,
				GeneratorTokenVisibility sourceVisibility) {
			var schema = resource.Item;
			EntitySchemaName = schema.Name;
			if (GlobalAppSettings.FeatureGenerateEntitySchemaClasses) {
				GenerateSchemaCode(context, resource, schema);
			}
			WriteEntityCode(context, resource);
			WriteEventProcessCode(context, resource);
			if (GlobalAppSettings.FeatureGenerateEmbeddedProcessSchemaClasses) {
				WriteEventProcessInContext(schema, context);
			}
		}

		/// <summary>
		/// Adds the fixed namespaces, then the events process's own usings. A using whose name is
		/// already present is added again only in aliased form and only when it has an alias; a new
		/// name is added with its alias, joined by " = " through ConcatIfNotEmpty.
		/// </summary>
		protected override void SpecifyCommonUsingCollection(Collection<string> commonUsingCollection, EntitySchema schema) {
			var commonUsingTokens = new[] {
				"System", "System.IO", "System.Drawing", "System.Collections.Generic", "System.Collections.ObjectModel", "System.Globalization",
				"DorraVex.Common", "DorraVex.Core", "DorraVex.Core.Configuration", "DorraVex.Core.Entities", "DorraVex.Core.Process",
				"DorraVex.Core.Process.Configuration", "Newtonsoft.Json", "Newtonsoft.Json.Linq"
			};
			foreach (var usingToken in commonUsingTokens) {
				commonUsingCollection.Add(usingToken);
			}
			if (schema.EventsProcessSchema == null) {
				return;
			}
			foreach (var usingInSchema in schema.EventsProcessSchema.Usings) {
				if (commonUsingCollection.Contains(usingInSchema.Name)) {
					if (!string.IsNullOrEmpty(usingInSchema.Alias)) {
						commonUsingCollection.Add(StringUtilities.ConcatIfNotEmpty(new[] { usingInSchema.Alias, usingInSchema.Name }, " = "));
					}
				} else {
					commonUsingCollection.Add(StringUtilities.ConcatIfNotEmpty(new[] { usingInSchema.Alias, usingInSchema.Name }, " = "));
				}
			}
		}

		/// <summary>
		/// Adds two protected members only when the schema has an events process and embedded
		/// process schema classes are generated: InitializeEventsProcessSchema assigns the
		/// factory's result, and the factory builds the generated events-process schema class from
		/// ProcessSchemaManager and this schema, then calls InitializePrimaryInfo.
		/// </summary>
		protected void AddEntitySchemaEventsProcessMethods(EntitySchema entitySchema, Collection<CodeGenerator.MethodCollectionItem> protectedMethods) {
			if ((entitySchema.EventsProcessSchema == null) || (!GlobalAppSettings.FeatureGenerateEmbeddedProcessSchemaClasses)) {
				return;
			}
			string processSchemaName = "Create" + GetEventsProcessSchemaName() + "Schema";
			var initMethod = new CodeGenerator.MethodCollectionItem("InitializeEventsProcessSchema", true, string.Empty, false, string.Empty, new Collection<string>());
			initMethod.MethodBody.Add("EventsProcessSchema = " + processSchemaName + "();");
			protectedMethods.Add(initMethod);
			protectedMethods.Add(new CodeGenerator.MethodCollectionItem(processSchemaName, false, "ProcessSchema", string.Empty, false, string.Empty,
					new Collection<string> {
						"var schema = new " + GetEventsProcessSchemaName() + "Schema(ProcessSchemaManager, this);",
						"schema.InitializePrimaryInfo();",
						"return schema;"
					}));
		}

		/// <summary>
		/// SetDefInheritance runs on the process schema before its class is written; afterwards two
		/// opened tokens of the context are closed.
		/// </summary>
		protected void WriteEventProcessInContext(EntitySchema schema, GeneratorContext context) {
			if (schema.EventsProcessSchema == null) {
				return;
			}
			schema.EventsProcessSchema.SetDefInheritance();
			WriteInternalProcessSchemaInContext(schema, context);
			context.CloseOpenedTokens(2);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Must run before base generation: the original name moves to SourceName and Name becomes
		/// the SchemaNameMacros token, so generated code refers to the schema through that token. A
		/// schema extending a parent other than the base schema also gets the
		/// ParentSchemaNameMacros token as its parent, in this generator's namespace.
		/// </summary>
		public override EntityCollection GenerateSources(SchemaCodeGeneratorResource<EntitySchema> resource) {
			resource.SourceName = resource.Name;
			resource.Name = CodeGenerator.SchemaNameMacros;
			EntitySchema schema = resource.Item;
			if (schema.ExtendParent && (schema.ParentSchemaUId != EntitySchema.BaseSchemaUId)) {
				resource.ParentName = CodeGenerator.ParentSchemaNameMacros;
				resource.ParentFullName = Namespace + "." + resource.ParentName;
			}
			return base.GenerateSources(resource);
		}

		/// <summary>
		/// The schema class region, documentation, attributes and header are written only when
		/// schema classes are generated; the body is always written, and WriteSchemaClassBody
		/// repeats the same flag check for the schema class contents.
		/// </summary>
		public override void WriteSchemaSourceInContext(SchemaCodeGeneratorResource<EntitySchema> resource, GeneratorContext context,
				GeneratorTokenVisibility sourceVisibility) {
			if (GlobalAppSettings.FeatureGenerateEntitySchemaClasses) {
				WriteClassRegion(context, resource.SchemaName, sourceVisibility);
				WriteSchemaClassDocumentation(context, resource);
				WriteSchemaClassAttributes(context, resource.Item);
				WriteSchemaClassName(context, resource, sourceVisibility);
			}
			WriteSchemaClassBody(context, resource, sourceVisibility);
		}

		#endregion

	}
}
