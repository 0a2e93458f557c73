/*
 * Generates C# source lines that serialize and restore the parameter values of generated process
 * element classes. GenerateMethodsApplyAndWritePropertyValues fills the bodies of
 * ApplyPropertiesDataValues and WritePropertiesData. It walks the schema parameters and skips
 * those ScipWrite rejects. For each remaining one, FillReadAndWriteParameterMethodBody picks a
 * read snippet and a write snippet by data value type. Two helpers then add these to the shared
 * bodies, guarding non-serializable values with UseFlowEngineMode. Static helpers also derive
 * names, find lanes and parameters, and emit an Assign method.
 */
using DorraVex.Core.CodeGeneration;
using DorraVex.Common;
using Common.Logging;
using System;
using System.Collections.Generic;

namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.ObjectModel;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Common;

	internal class ProcessGenerator
	{

		#region Methods: Private

		private static Collection<string> WriteLocalizableDataValueType(string propertyName) {
			return new Collection<string> {
				propertyName + " = reader.GetLocalizableStringValue();"
			};
		}

		private static Collection<string> WriteEntityColumnMappingCollectionDataValueType(string propertyName) {
			return new Collection<string> {
				"if (UseFlowEngineMode) {",
				"	" + propertyName + " = reader.GetValue<EntityColumnMappingValues>();",
				"}"
			};
		}

		/// <summary>
		/// The generated write runs only when the entity and its Schema are non-null. In flow
		/// engine mode the entity writes itself; otherwise it is stored as a JSON string, and the
		/// read body mirrors both forms.
		/// </summary>
		private static void WriteEntityDataValueType(out Collection<string> writeParameterMethodBody,
			out Collection<string> readParameterMethodBody, string propertyName) {
			writeParameterMethodBody = new Collection<string> {
				"if (" + propertyName + " != null && " + propertyName + ".Schema != null" + ") {",
				"	if (UseFlowEngineMode) {",
				"		" + propertyName + ".Write(writer" + ", \"" + propertyName + "\");",
				"	} else {",
				"		string serializedEntity = Entity.SerializeToJson(" + propertyName + ");",
				"		writer.WriteValue(\"" + propertyName + "\", serializedEntity, null);",
				"	}",
				"}"
			};
			readParameterMethodBody = new Collection<string> {
				"if (UseFlowEngineMode) {",
				"	" + propertyName + " = reader.GetValue<Entity>();",
				"} else {",
				"	" + propertyName + " = Entity.DeserializeFromJson(UserConnection, reader.GetValue<System.String>());",
				"}"
			};
		}

		/// <summary>
		/// The generated write skips values whose runtime type is neither serializable nor
		/// implements ISerializable, so such values are not written.
		/// </summary>
		private static void WriteObjectDataValueType(out Collection<string> writeParameterMethodBody, out Collection<string> readParameterMethodBody, string propertyName) {
			writeParameterMethodBody = new Collection<string> {
				"if (" + propertyName + " != null) {",
				"	if (" + propertyName + ".GetType().IsSerializable || " + propertyName + ".GetType().GetInterface(\"ISerializable\") != null) {",
				"		writer.WriteSerializableObjectValue(\"" + propertyName + "\", " + propertyName + ", null);",
				"	}",
				"}"
			};
			readParameterMethodBody = new Collection<string> {
				propertyName + " = reader.GetSerializableObjectValue();"
			};
		}

		/// <summary>
		/// The checks run in order and the first match wins, so an IMetaDataSerializable type never
		/// reaches the serializable branch. Some branches set only the read body, leaving the write
		/// body null, so nothing is written for them. When no branch matches, both bodies stay null
		/// and the parameter is left out of both generated methods.
		/// </summary>
		private void FillReadAndWriteParameterMethodBody(out Collection<string> writeParameterMethodBody, out Collection<string> readParameterMethodBody,
			ProcessSchemaParameter parameter) {
			writeParameterMethodBody = null;
			readParameterMethodBody = null;
			DataValueType type = parameter.DataValueType;
			Type parameterValueType = type.ValueType;
			string propertyName = parameter.Name;
			if (typeof(IMetaDataSerializable).IsAssignableFrom(parameterValueType)) {
				writeParameterMethodBody = new Collection<string> {
					propertyName + ".WritePropertiesData(writer);"
				};
				readParameterMethodBody = new Collection<string> {
					propertyName + ".ReadPropertiesData(reader);"
				};
			} else if (type.Name == "Object") {
				WriteObjectDataValueType(out writeParameterMethodBody, out readParameterMethodBody, propertyName);
			} else if (type.Name == "EntityDataValueType") {
				WriteEntityDataValueType(out writeParameterMethodBody, out readParameterMethodBody, propertyName);
			} else if (type.Name == "ObjectList" || type.Name == "CompositeObjectList") {
				GenerateReadAndWriteSerializableObjectValue(out writeParameterMethodBody, out readParameterMethodBody, propertyName, type);
			} else if (type.Name == "EntityColumnMappingCollectionDataValueType") {
				readParameterMethodBody = WriteEntityColumnMappingCollectionDataValueType(propertyName);
			} else if (parameterValueType.IsSerializable) {
				writeParameterMethodBody = new Collection<string> {
					"if (!HasMapping(\"" + propertyName + "\")) {",
					"	writer.WriteValue(\"" + propertyName + "\", " + propertyName + ", " + GeneratorUtilities.GenerateDefValue(parameterValueType) + ");",
					"}"
				};
				var functionName = GetFunctionName(parameterValueType, parameterValueType.FullName);
				readParameterMethodBody = new Collection<string> {
					propertyName + " = reader." + functionName + "();"
				};
			} else if (type.Name == "LocalizableStringDataValueType" || parameter.DataValueType.Name == "LocalizableParameterValuesListDataValueType") {
				readParameterMethodBody = WriteLocalizableDataValueType(propertyName);
			}
		}

		/// <summary>
		/// A null read body adds nothing. For a non-serializable parameter named Amount the lines
		/// are: case "Amount":, then a guard that breaks unless UseFlowEngineMode, then the
		/// indented read lines, then break;.
		/// </summary>
		private void FillApplyMetaDataMethodBody(Collection<string> applyMetaDataMethodBody, Collection<string> readMethodBody, string parameterName, bool isSerializableValue) {
			if (readMethodBody == null) {
				return;
			}
			applyMetaDataMethodBody.Add(string.Format("\tcase \"{0}\":", parameterName));
			if (!isSerializableValue) {
				applyMetaDataMethodBody.Add("\t\tif (!UseFlowEngineMode) {");
				applyMetaDataMethodBody.Add("\t\t\tbreak;");
				applyMetaDataMethodBody.Add("\t\t}");
			}
			foreach (var line in readMethodBody) {
				applyMetaDataMethodBody.Add("\t\t" + line);
			}
			applyMetaDataMethodBody.Add("\tbreak;");
		}

		private void FillWritePropertiesDataMethodBody(Collection<string> writePropertiesDataMethodBody,
			Collection<string> writeMethodBody, bool isSerializableValue) {
			if (writeMethodBody == null) {
				return;
			}
			// Non-serializable values are written only in flow engine mode, which matches the
			// read-side guard.
			if (isSerializableValue) {
				writePropertiesDataMethodBody.AddRange(writeMethodBody);
			} else {
				writePropertiesDataMethodBody.Add("if (UseFlowEngineMode) {");
				foreach (var line in writeMethodBody) {
					writePropertiesDataMethodBody.Add("	" + line);
				}
				writePropertiesDataMethodBody.Add("}");
			}
		}

		/// <summary>
		/// Known type codes map to typed reader calls, for example Int32 gives GetIntValue. Other
		/// types fall back to the generic form with the given name, so System.Decimal gives
		/// GetValue&lt;System.Decimal&gt;.
		/// </summary>
		private string GetFunctionName(Type type, string valueTypeName) {
			var typeCode = System.Type.GetTypeCode(type);
			string functionName = null;
			switch (typeCode) {
				case TypeCode.Boolean:
					functionName = "GetBoolValue";
					break;
				case TypeCode.DateTime:
					functionName = "GetDateTimeValue";
					break;
				case TypeCode.Double:
					functionName = "GetDoubleValue";
					break;
				case TypeCode.Int32:
					functionName = "GetIntValue";
					break;
				case TypeCode.String:
					functionName = "GetStringValue";
					break;
				case TypeCode.Object:
					if (type == typeof(Guid)) {
						functionName = "GetGuidValue";
					} else if (type == typeof(Enum)) {
						functionName = "GetEnumValue";
					}
					break;
			}
			if (StringUtilities.IsNullOrEmpty(functionName)) {
				functionName = "GetValue<" + valueTypeName + ">";
			}
			return functionName;
		}

		/// <summary>
		/// Returns true, meaning skip, for inherited parameters. It also returns true for any
		/// parameter whose value source is not None, ConstValue or Script.
		/// </summary>
		private bool ScipWrite(ProcessSchemaParameter parameter){
			if (parameter.IsInherited) {
				return true;
			}
			var source = parameter.SourceValue.Source;
			return source != ProcessSchemaParameterValueSource.None &&
				source != ProcessSchemaParameterValueSource.ConstValue &&
				source != ProcessSchemaParameterValueSource.Script;
		}

		/// <summary>
		/// The write body opens an object named after the element and writes the base data first.
		/// It closes the object early for Inactive elements, so their parameters are not written.
		/// The read body is a switch on reader.CurrentName, closed after the loop.
		/// </summary>
		private void AddMethodsWriteAndReadPropertyValues(Collection<string> readValuesMethodBody,
			Collection<string> writeValuesMethodBody, BaseProcessUserTaskSchema schema) {
			readValuesMethodBody.Add("switch (reader.CurrentName) {");
			writeValuesMethodBody.Add("writer.WriteStartObject(Name);");
			writeValuesMethodBody.Add("base.WritePropertiesData(writer);");
			writeValuesMethodBody.Add("if (Status == Core.Process.ProcessStatus.Inactive) {");
			writeValuesMethodBody.Add("	writer.WriteFinishObject();");
			writeValuesMethodBody.Add("	return;");
			writeValuesMethodBody.Add("}");
			foreach (var parameter in schema.Parameters) {
				if (ScipWrite(parameter) ) {
					continue;
				}
				Collection<string> writeParameterMethodBody;
				Collection<string> readParameterMethodBody;
				FillReadAndWriteParameterMethodBody(out writeParameterMethodBody, out readParameterMethodBody, parameter);
				var isSerializableValue = parameter.IsValueSerializable;
				FillWritePropertiesDataMethodBody(writeValuesMethodBody, writeParameterMethodBody, isSerializableValue);
				FillApplyMetaDataMethodBody(readValuesMethodBody, readParameterMethodBody, parameter.Name, isSerializableValue);
			}
			writeValuesMethodBody.Add("writer.WriteFinishObject();");
			readValuesMethodBody.Add("}");
		}

		#endregion

		#region Methods: Internal

		internal static string GetFlowNodeSchemaName(ProcessSchemaBaseElement schemaElement) {
			return schemaElement.BaseProcessSchema.Name;
		}

		internal static string GetProcessElementClassName(MetaItem flowNode) {
			return flowNode.Name + "FlowElement";
		}

		/// <summary>
		/// Looks through every lane of every lane set. If no lane matches, it retries with the
		/// container UId of the element that has that UId.
		/// </summary>
		internal static ProcessSchemaLane FindProcessSchemaLane(ProcessSchema processSchema, Guid laneUId) {
			foreach (ProcessSchemaLaneSet laneSet in processSchema.LaneSets) {
				foreach (ProcessSchemaLane schemaLane in laneSet.Lanes) {
					if (schemaLane.UId == laneUId) {
						return schemaLane;
					}
				}
			}
			return FindProcessSchemaLane(processSchema, processSchema.GetBaseElementByUId(laneUId).ContainerUId);
		}

		/// <summary>
		/// Emits an Assign override only when at least one parameter has IsCopyValue. The cast line
		/// is inserted after the count check so it never causes an empty method. Each copy line
		/// reads the value from executingItem.
		/// </summary>
		internal static void WriteMethodAssign(Collection<CodeGenerator.MethodCollectionItem> methods, string className,
			IParametrizedProcessSchemaElement parametrizedElement) {
			var methodBody = new Collection<string>();
			foreach (ProcessSchemaParameter parameter in parametrizedElement.Parameters) {
				if (parameter.IsCopyValue) {
					methodBody.Add(parameter.Name + " = executingItem." + parameter.Name + ";");
				}
			}
			if (methodBody.Count == 0) {
				return;
			}
			methodBody.Insert(0, "var executingItem = (" + className + ")processFlowElement;");
			CodeGenerator.MethodCollectionItem method = new CodeGenerator.MethodCollectionItem("Assign", true, string.Empty,
								"ProcessFlowElement processFlowElement",
								true, "processFlowElement", methodBody);
			methods.Add(method);
		}

		/// <summary>
		/// A parameter counts as inherited if flagged so, or if its container is an intermediate
		/// catch signal or timer event. An empty container UId, or one equal to the process UId,
		/// gives false.
		/// </summary>
		internal static bool GetIsProcessSchemaParameterInherited(ProcessSchemaParameter parameter) {
			if (parameter.IsInherited) {
				return true;
			}
			ProcessSchema processSchema = (ProcessSchema)parameter.BaseProcessSchema;
			var parameterContainerUId = parameter.ContainerUId;
			if (GuidUtilities.IsEmpty(parameterContainerUId) || parameterContainerUId == processSchema.UId) {
				return false;
			}
			var element = processSchema.GetBaseElementByUId(parameterContainerUId);
			return element is ProcessSchemaIntermediateCatchSignalEvent || element is ProcessSchemaIntermediateCatchTimerEvent;
		}

		/// <summary>
		/// For example, a parameter named RecordId gives a field name like _recordId.
		/// </summary>
		internal static string GetParameterFieldName(string parameterName) {
			return "_" + StringUtilities.ToLowerCamelCase(parameterName);
		}

		/// <summary>
		/// Returns null when the UId is not found. When PropertyName is set, it returns a new
		/// parameter renamed to PropertyName, so the schema's own parameter keeps its name.
		/// </summary>
		internal static ProcessSchemaParameter FindParameter(Guid parameterUId, BaseProcessSchema schema) {
			ProcessSchemaParameter parameter = schema.ForceGetParameters().FindByUId(parameterUId);
			if (parameter == null) {
				return null;
			}
			if (StringUtilities.IsNullOrEmpty(parameter.PropertyName)) {
				return parameter;
			}
			return new ProcessSchemaParameter(parameter) {
				Name = parameter.PropertyName
			};
		}

		/// <summary>
		/// Generates a typed WriteSerializableObject call under the property name and a matching
		/// ReadSerializableObject assignment. Both use the type alias of the data value type.
		/// </summary>
		internal static void GenerateReadAndWriteSerializableObjectValue(out Collection<string> writeValuesMethodBody,
			out Collection<string> readValuesMethodBody, string propertyName, DataValueType dataValueType) {
			var valueTypeName = GeneratorUtilities.GenerateTypeAlias(dataValueType.ValueType);
			writeValuesMethodBody = new Collection<string> { "WriteSerializableObject<" + valueTypeName +
				">(writer, \"" + propertyName + "\", " + propertyName + ");" };
			readValuesMethodBody = new Collection<string> { propertyName + " = ReadSerializableObject<"
				+ valueTypeName + ">(reader);" };
		}

		internal void GenerateMethodsApplyAndWritePropertyValues(
			BaseProcessUserTaskSchema schema, Collection<string> readValuesMethodBody, Collection<string> writeValuesMethodBody) {
			// The base data is applied first, so the generated switch handles only this schema's
			// parameters.
			readValuesMethodBody.Add("base.ApplyPropertiesDataValues(reader);");
			AddMethodsWriteAndReadPropertyValues(readValuesMethodBody, writeValuesMethodBody, schema);
		}
		
		#endregion

	}

}
