/*
 * Scans assemblies for classes marked with DefaultBindingAttribute and registers each service and
 * name to component pair with ClassFactory, skipping pairs ClassFactory already has. Type loading
 * tolerates partial failure: loader errors are logged and the types that did load are still
 * scanned. All pairs from one assembly are collected first, groups sharing a service and name are
 * logged as errors, and then every collected pair is passed to ClassFactory.Bind, duplicates
 * included.
 */
using DorraVex.Common;
using Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DorraVex.Core.Factories
{
	internal static class DefaultBinder
	{
		/// <summary>
		/// The logger is created on first use.
		/// </summary>
		private static readonly Lazy<ILog> _log = new Lazy<ILog>(() => LogManager.GetLogger(typeof(DefaultBinder)));

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.SpacingRules",
			"SA1009:ClosingParenthesisMustBeSpacedCorrectly",
			Justification = "https://github.com/StyleCop/StyleCop/issues/141")]
		private static void CheckForDuplicates(
			List<(Type service, Type component, string name)> bindingMapping) {

			// Groups by service and name only, so two classes marked for the same service with no
			// name form one group of two.
			List<IGrouping<(Type service, string name), (Type service, Type component, string name)>>
				duplicateBindings = bindingMapping
					.GroupBy(binding => (binding.service, binding.name))
					.Where(group => group.Count() > 1).ToList();
			if (!duplicateBindings.Any()) {
				return;
			}

			foreach (var group in duplicateBindings) {
				IEnumerable<Type> implementationTypes = group.Select(binding => binding.component);
				var binding = group.First();
				// Duplicates are only logged, with the exception handed to the logger rather than
				// thrown, so binding still proceeds.
				_log.Value.Error("Check default binding duplicates error",
					new DuplicateBindingException(binding.service, string.Join(",", implementationTypes), binding.name));
			}
		}

		private static IEnumerable<Type> SafelyGetAssemblyTypes(Assembly assembly) {
			try {
				return assembly.GetTypes();
			} catch (ReflectionTypeLoadException ex) {
				ex.LoaderExceptions?.ForEach(exception => _log.Value.Error("Error, while loading assembly", exception));
				// For types that failed to load, Types holds null entries, which are filtered out;
				// if Types itself is null the method returns null.
				return ex.Types?.Where(type => type != null);
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.SpacingRules",
			"SA1009:ClosingParenthesisMustBeSpacedCorrectly",
			Justification = "https://github.com/StyleCop/StyleCop/issues/141")]
		internal static void BindDefaultImplementationsToServices(Assembly assembly) {
			ValidateUtilities.CheckArgumentNull(assembly, nameof(assembly));
			Type attributeType = typeof(DefaultBindingAttribute);

			var bindingMapping = new List<(Type service, Type component, string name)>();

			IEnumerable<Type> types = SafelyGetAssemblyTypes(assembly);
			// A null type list ends the call without binding anything.
			if (types == null) {
				return;
			}
			foreach (Type type in types) {
				// With inherit set to false, only attributes declared on the type itself count,
				// not ones on base classes.
				object[] attributes = type.GetCustomAttributes(attributeType, false);
				if (attributes.Length == 0) {
					continue;
				}
				foreach (DefaultBindingAttribute attribute in attributes) {
					// A pair ClassFactory already knows is left untouched and takes no part in the
					// duplicate check.
					if (ClassFactory.HasBinding(attribute.Service, attribute.Name)) {
						continue;
					}
					string name = attribute.Name;
					// An empty name becomes null, so it groups and binds the same as an attribute
					// with no name.
					if (name == string.Empty) {
						name = null;
					}
					bindingMapping.Add((attribute.Service, type, name));
				}
			}

			CheckForDuplicates(bindingMapping);

			bindingMapping.ForEach(binding => ClassFactory.Bind(binding.service, binding.component, binding.name));
		}

		/// <summary>
		/// A null sequence is ignored; each assembly is checked for duplicates on its own, and
		/// pairs bound by an earlier assembly are skipped by HasBinding in later ones.
		/// </summary>
		internal static void BindDefaultImplementationsToServices(IEnumerable<Assembly> assemblies) {
			if (assemblies == null) {
				return;
			}
			assemblies.ForEach(BindDefaultImplementationsToServices);
		}
	}
}
