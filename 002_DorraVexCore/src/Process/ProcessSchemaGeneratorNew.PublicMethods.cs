/*
 * Generates C# source text for a process schema and resolves meta paths of process parameters into
 * code or display paths. WriteProcessCode builds line collections for the generated method bodies
 * and lets helper methods fill them with per-element lines. It then closes each body and writes
 * the private properties before the public ones, followed by the methods grouped as private,
 * protected and public. GetPropertyPathByMetaPath walks a dot-separated meta path segment by
 * segment, resolving elements, parameters, entity columns and design-mode properties into either a
 * code expression or a caption path. GetMetaPath passes the reverse lookup to GetSchemaMetaPath.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using Common.Logging;

namespace DorraVex.Core.Process
{
    using DorraVex.Common;
    using DorraVex.Core;
    using DorraVex.Core.CodeGeneration;
    using DorraVex.Core.Entities;
    
    public partial class ProcessSchemaGeneratorNew : SchemaCodeGenerator<ProcessSchema>
    {
        /// <summary>
        /// Writes process source code.
        /// </summary>
        /// <param name="context">Generator context.</param>
        /// <param name="resource">Source code generator resource.</param>
        /// <param name="sourceVisibility">Process visibility.</param>
        #region Methods: Public


        public virtual void WriteProcessCode(GeneratorContext context, SchemaCodeGeneratorResource<ProcessSchema> resource,
            GeneratorTokenVisibility sourceVisibility)
        {
            ProcessSchema schema = resource.Item;
            Collection<string> statement = new Collection<string>();
            // The generated PrepareStart body starts by binding the context to the process
            // instance, so every line appended later by PrepareStartMethodBody or
            // WriteElementsProcessCode runs after that assignment.
            Collection<string> startMethodBody = new Collection<string>
            {
                $"context.Process = this;"
            };
            Collection<string> eventMethodDeclBody = new Collection<string>();
            // Opening of the generated ProcessQueue: it calls the base, returns early when no
            // tasks are queued, and opens a switch on the next queued task.
            // WriteElementsProcessCode appends the cases, and the switch is closed further down.
            Collection<string> processQueueElementBody = new Collection<string>
            {
                "bool result = base.ProcessQueue(context);",
                "if (context.QueueTasks.Count == 0) {",
                "\treturn result;",
                "}",
                "switch (context.QueueTasks.Peek()) {"
            };
            Collection<string> throwMethodBody = new Collection<string>();
            Collection<string> flowElementsInitializeBody = new Collection<string>();

            // Only a private source closes two of the context's opened tokens before its class
            // region is written; other visibilities leave them as they are.
            if (sourceVisibility == GeneratorTokenVisibility.Private)
            {
                context.CloseOpenedTokens(2);
            }

            WriteClassRegion(context, resource.Name, sourceVisibility);

            WriteClassName(context, resource.Name, resource.ParentFullName, false, resource.IsGeneric,
                resource.GenericTypeParameter, resource.GenericConstraint, sourceVisibility,
                GetExcludeDocumentationSection());
            // Pairs with the method added by AddInitializeMetaPathParameterValuesMethod below,
            // which puts it into the protected method collection.
            statement.Add("InitializeMetaPathParameterValues();");

            var publicPropertyCollection = new Collection<CodeGenerator.PropertyCollectionItem>();
            // The doubled braces produce literal {0}..{3} placeholders in the generated string,
            // while the schema name is inlined at generation time. For a schema named Order the
            // first message starts with "Process: Order, Source element: {0}".
            var privatePropertyCollection = new Collection<CodeGenerator.PropertyCollectionItem> {
                new CodeGenerator.PropertyCollectionItem("InternalSchemaUId", "Guid", new Collection<string>
                {
                    $"return {GeneratorUtilities.GenerateValue(GetOwnerSchemaUId(schema))};"
                }),
                new CodeGenerator.PropertyCollectionItem("ConditionalExpressionLogMessage", "string", new Collection<string>
                {
                    $"return \"Process: {schema.Name}, Source element: {{0}}, Conditional flow: {{1}}, Expression: {{2}}, Result: {{3}}\";"
                }),
                new CodeGenerator.PropertyCollectionItem("DeadEndGatewayLogMessage", "string", new Collection<string>
                {
                    $"return \"Process: {schema.Name}, Source element: {{0}}, None of the exclusive gateway conditions are met!\";"
                }),
            };

            var methodCollection = new Collection<CodeGenerator.MethodCollectionItem>();
            var protectedMethodCollection = new Collection<CodeGenerator.MethodCollectionItem>();
            var privateMethodCollection = new Collection<CodeGenerator.MethodCollectionItem>();

            InsertProcessTokens(schema);

            WriteProcessProperties(context, schema, publicPropertyCollection);

            // Runs after WriteProcessProperties so that it sees the public properties already
            // collected, and it may append to the constructor statements before the constructor is
            // written.
            PrepareStartMethodBody(resource, statement, startMethodBody, publicPropertyCollection);

            WriteConstructor(context, resource.Name, GeneratorTokenVisibility.Public, "UserConnection userConnection", true,
                "userConnection", statement);
            WriteProcessUserDefinedMethods(schema, methodCollection);
            // Fills the ProcessQueue cases, the OnExecuted cases, the ThrowEvent cases and extra
            // PrepareStart lines with the code for each element.
            WriteElementsProcessCode(schema, processQueueElementBody, eventMethodDeclBody, throwMethodBody,
                startMethodBody);

            // The switch on the message is only emitted when element cases exist, so a schema
            // without throw handlers gets no empty switch.
            if (throwMethodBody.Count > 0)
            {
                throwMethodBody.Insert(0, "switch(message) {");
                throwMethodBody.Add("}");
            }

            // Appended after the closing brace, outside the switch, so the base handler follows
            // any case lines.
            throwMethodBody.Add("base.ThrowEvent(context, message);");

            // Only embedded process generators process the queue right after throwing the event
            // and after OnExecuted. Only they also receive the ProcessQueue override that these
            // bodies call.
            if (IsEmbeddedProcessSchemaGenerator)
            {
                throwMethodBody.Add("ProcessQueue(context);");
            }

            if (eventMethodDeclBody.Count > 0)
            {
                // The interpolated string turns the doubled brace into a single literal opening
                // brace in the generated switch.
                eventMethodDeclBody.Insert(0, $"switch (e.Context.SenderName) {{");
                eventMethodDeclBody.Add("}");
            }

            if (IsEmbeddedProcessSchemaGenerator)
            {
                eventMethodDeclBody.Add("ProcessQueue(e.Context);");
            }

            // Closes the switch opened in the initial ProcessQueue lines.
            processQueueElementBody.Add("}");

            // When the base call reports false while tasks are still queued, the generated method
            // processes the queue again before returning the original result.
            processQueueElementBody.Add("if (!result && context.QueueTasks.Count > 0) {");
            processQueueElementBody.Add("\tProcessQueue(context);");
            processQueueElementBody.Add("}");
            processQueueElementBody.Add("return result;");

            AddSchemaMethods(schema, schema.ParentSchema, protectedMethodCollection, methodCollection);

            // The start body is complete at this point, because WriteElementsProcessCode has
            // already appended its lines.
            protectedMethodCollection.Add(new CodeGenerator.MethodCollectionItem("PrepareStart", true,
                string.Empty, "ProcessExecutingContext context", true, "context", startMethodBody));
            if (IsEmbeddedProcessSchemaGenerator)
            {
                protectedMethodCollection.Add(new CodeGenerator.MethodCollectionItem("ProcessQueue",
                    true, "bool", "ProcessExecutingContext context", false, string.Empty,
                    processQueueElementBody));
            }

            AddCompleteApplyingFlowElementsPropertiesDataMethod(protectedMethodCollection);

            AddSchemaLocalizableStringsAsProperties(schema, publicPropertyCollection);
            // Localizable strings are added to the public collection first, so they are written
            // together with the process properties.
            WritePropertyCollection(context, GeneratorTokenVisibility.Private, privatePropertyCollection);
            WritePropertyCollection(context, GeneratorTokenVisibility.Public, publicPropertyCollection);

            AddInitializeMetaPathParameterValuesMethod(schema, protectedMethodCollection);

            // Only the schema's own flow nodes are registered, never inherited ones or other flow
            // elements. A node named Task1 yields "FlowElements[Task1.SchemaElementUId] = new
            // Collection<ProcessFlowElement> { Task1 };". With no own nodes,
            // InitializeFlowElements has an empty body.
            foreach (ProcessSchemaFlowElement flowElement in schema.GetFlowElements())
            {
                if ((flowElement is ProcessSchemaFlowNode) == false || flowElement.IsInherited)
                {
                    continue;
                }
                flowElementsInitializeBody.Add(
                    $"FlowElements[{flowElement.Name}.SchemaElementUId] = new Collection<ProcessFlowElement> {{ {flowElement.Name} }};");
            }
            privateMethodCollection.Add(new CodeGenerator.MethodCollectionItem("InitializeFlowElements",
                false, string.Empty, false, string.Empty, flowElementsInitializeBody));

            privateMethodCollection.Add(new CodeGenerator.MethodCollectionItem("OnExecuted", false,
                string.Empty, "object sender, ProcessActivityAfterEventArgs e", false, string.Empty,
                eventMethodDeclBody));

            WriteConditionalFlowExpressionExecuteMethods(schema, privateMethodCollection);

            WriteProcessExecutionContextItemMethods(schema, privateMethodCollection);

            methodCollection.Add(new CodeGenerator.MethodCollectionItem("ThrowEvent", true, string.Empty,
                "ProcessExecutingContext context, string message", false, string.Empty, throwMethodBody));

            // The read/write properties data methods go into all three collections, so the call
            // has to run before any WriteMethodCollection below.
            var cloneShallowMethodBody = new Collection<string>();GenerateReadAndWritePropertiesDataMethods(privateMethodCollection, protectedMethodCollection, methodCollection, schema);
            WriteCloneShallowMethodBody(schema, cloneShallowMethodBody);
            methodCollection.Add(new CodeGenerator.MethodCollectionItem("CloneShallow", true,
                "object", string.Empty, false, string.Empty, cloneShallowMethodBody));

            // The order of these calls fixes the order of the private, protected and public
            // methods in the emitted class.
            WriteMethodCollection(context, GeneratorTokenVisibility.Private, privateMethodCollection);
            WriteMethodCollection(context, GeneratorTokenVisibility.Protected, protectedMethodCollection);
            WriteMethodCollection(context, GeneratorTokenVisibility.Public, methodCollection);
        }

        /// <summary>
        /// Gets the property value path by a property full meta path.
        /// </summary>
        /// <param name="parameter">Source parameter.</param>
        /// <param name="propertyMetaPath">Property meta path.</param>
        /// <param name="getDisplayPropertyPath">Flag getting display property path instead of meta property path.</param>
        /// <param name="addProcessPropertyPath">Flag writes process source property path.</param>
        /// <returns>Property value path.</returns>
        public virtual string GetPropertyPathByMetaPath(ProcessSchemaParameter parameter, string propertyMetaPath,
            bool getDisplayPropertyPath = false, bool addProcessPropertyPath = true)
        {
            var schema = parameter.ProcessSchema;
            // A missing meta path is reported with the name of the owning flow element when the
            // parameter's container is found, and with the parameter alone otherwise.
            if (StringUtilities.IsNullOrEmpty(propertyMetaPath))
            {
                var ownerFlowElement = schema.FlowElements.FindByUId(parameter.ContainerUId);
                if (ownerFlowElement != null)
                {
                    throw new MetaPathNullOrEmptyException(parameter.GetCaptionOrName(), ownerFlowElement.Name);
                }
                throw new MetaPathNullOrEmptyException(parameter.GetCaptionOrName());
            }
            // Each segment either matches the property-name pattern, which has PropertyName and
            // Item groups, or is treated as a plain design-mode meta property name of the current
            // type.
            var metaPathElements = propertyMetaPath.Split('.');
            ProcessSchemaBaseElement element = null;
            ProcessSchemaParameter currentParameter = null;
            Type currentType = null;
            var sb = new StringBuilder();
            for (var i = 0; i < metaPathElements.Length; i++)
            {
                string propertyName = metaPathElements[i];
                var match = GeneratorUtilities.GetRegexPropertyNameParser().Match(propertyName);
                if (match.Success)
                {
                    var currentPropertyName = match.Groups["PropertyName"].Value;
                    var currentPropertyItem = match.Groups["Item"].Value;
                    // Every matched segment resets the current type to the schema type. An Element
                    // segment then narrows it to the element's type for the plain segments that
                    // follow.
                    currentType = schema.GetType();
                    // bool.Parse throws when the item text is not a boolean. An IsSchema segment
                    // only adds ".Schema", because it matches none of the branches below.
                    if (currentPropertyName.Equals("IsSchema") && bool.Parse(currentPropertyItem))
                    {
                        sb.Append(".Schema");
                    }

                    if (currentPropertyName.Equals("Element"))
                    {
                        Guid elementUId;
                        if (Guid.TryParse(currentPropertyItem, out elementUId))
                        {
                            element = schema.GetBaseElementByUId(elementUId);
                            currentType = element.GetType();
                            if (getDisplayPropertyPath)
                            {
                                sb.Append(GetNameOrCaption(element));
                            }
                            else
                            {
                                // The "process." prefix is added only when the flag is set, the
                                // parameter has a UId, and FindParameter does not locate that UId
                                // among the schema's parameters.
                                if (addProcessPropertyPath && parameter.UId.IsNotEmpty() && ProcessGenerator.FindParameter(parameter.UId, schema) == null)
                                {
                                    sb.Append("process.");
                                }
                                sb.Append(element.Name);
                            }
                        }
                        else
                        {
                            // The reported source type is always string, because the item is regex
                            // group text.
                            throw new InvalidTypeCastException(currentPropertyItem.GetType(), typeof(Guid));
                        }
                    }
                    else if (currentPropertyName.Equals("Parameter"))
                    {
                        Guid parameterUId;
                        if (Guid.TryParse(currentPropertyItem, out parameterUId))
                        {
                            // Without a preceding Element segment the parameter is looked up on
                            // the schema. Otherwise it comes from the element's parameters, and
                            // the cast fails for an element that does not implement
                            // IParametrizedProcessSchemaElement.
                            if (element == null)
                            {
                                currentParameter = ProcessGenerator.FindParameter(parameterUId, schema);
                            }
                            else
                            {
                                currentParameter =
                                    ((IParametrizedProcessSchemaElement) element).Parameters.GetByUId(parameterUId);
                            }
                            if (getDisplayPropertyPath)
                            {
                                sb.Append("." + GetNameOrCaption(currentParameter));
                            }
                            else
                            {
                                // In code mode an element Task1 followed by a parameter Amount
                                // yields "Task1" then ".Amount", giving "Task1.Amount". Without an
                                // element, the separator is either the "process." prefix or a dot
                                // that is stripped at the end.
                                if (addProcessPropertyPath && element == null && parameter.UId.IsNotEmpty() && ProcessGenerator.FindParameter(parameter.UId, schema) == null)
                                {
                                    sb.Append("process.");
                                }
                                else
                                {
                                    sb.Append(".");
                                }
                                sb.Append(currentParameter.Name);
                            }
                        }
                        else
                        {
                            throw new InvalidTypeCastException(currentPropertyItem.GetType(), typeof(Guid));
                        }
                    }
                    else if (currentPropertyName.Equals("EntityColumn"))
                    {
                        Guid columnUId;
                        if (Guid.TryParse(currentPropertyItem, out columnUId))
                        {
                            // An EntityColumn segment contributes nothing unless the last resolved
                            // parameter has an entity data value type.
                            if (currentParameter != null && currentParameter.DataValueType is EntityDataValueType)
                            {
                                EntitySchema referenceEntitySchema =
                                    GeneratorUtilities.FindEntitySchemaByUIdOrName(schema.PackageUId,
                                        currentParameter.ReferenceSchemaUId,
                                        currentParameter.ReferenceSchemaName, UserConnection);
                                if (referenceEntitySchema == null)
                                {
                                    // An entity schema that cannot be found is logged and raised
                                    // as an error only when safe process source generation is
                                    // enabled. Otherwise the segment is skipped and the path built
                                    // so far is kept.
                                    if (GlobalAppSettings.FeatureUseSafeProcessSourceGeneration)
                                    {
                                        ProcessDesignLog.Warn("Can't find Entity schema with UId" +
                                                              $" '{currentParameter.ReferenceSchemaUId}'.");
                                        throw new EntitySchemaNotFoundException(
                                            currentParameter.ReferenceSchemaUId);
                                    }
                                }
                                else
                                {
                                    EntitySchemaColumn column =
                                        GetSchemaColumnByMetaPath(referenceEntitySchema, currentPropertyItem);
                                    // The path built so far is captured first, because in code
                                    // mode the builder is cleared and replaced by the column value
                                    // expression generated around that path.
                                    string temporaryPropertyValuePath = sb.ToString();
                                    if (getDisplayPropertyPath)
                                    {
                                        sb.Append("." + column.Caption);
                                    }
                                    else
                                    {
                                        sb.Clear();

                                        var generatedProperty =
                                            GeneratorUtilities.GenerateEntityColumnValue(column,
                                                temporaryPropertyValuePath);
                                        sb.Append(generatedProperty);
                                    }
                                }
                            }
                        }
                        else
                        {
                            throw new InvalidTypeCastException(currentPropertyItem.GetType(), typeof(Guid));
                        }
                    }
                }
                else
                {
                    // A plain segment before any matched segment means the path is not in the
                    // encoded form, so the whole input is returned unchanged.
                    if (currentType == null)
                    {
                        return propertyMetaPath;
                    }
                    var classDescriptor = GetDesignModeClassDescriptor(currentType);
                    // The first descriptor whose meta property name matches contributes its
                    // caption or code name. A segment with no matching descriptor adds nothing.
                    foreach (var descriptor in classDescriptor.Properties)
                    {
                        if (string.Equals(descriptor.MetaPropertyName, propertyName))
                        {
                            if (getDisplayPropertyPath)
                            {
                                sb.Append("." + descriptor.Caption);
                            }
                            else
                            {
                                sb.Append("." + descriptor.Name);
                            }
                            break;
                        }
                    }
                }
            }
            // Drops the leading separator left when the path starts with a parameter or property
            // segment, so ".Amount" becomes "Amount".
            if ((sb.Length > 0) && (sb[0] == '.'))
            {
                sb.Remove(0, 1);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the property meta path by a schema and property path.
        /// </summary>
        /// <param name="schema">Source process schema.</param>
        /// <param name="path">Property path.</param>
        /// <returns>Property meta path.</returns>
        public virtual string GetMetaPath(ProcessSchema schema, string path)
        {
            return GetSchemaMetaPath(schema, path);
        }

        #endregion
    }
}
