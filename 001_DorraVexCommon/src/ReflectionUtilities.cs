namespace DorraVex.Common
{
	using System;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Reflection;

	#region Class: ReflectionUtilities

	/// <summary>
	/// Methods that work with types and their members through reflection.
	/// </summary>
	public static class ReflectionUtilities
	{

		#region Constants: Private

		private const BindingFlags DefaultBindingFlags =
			BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		#endregion

		#region Methods: Private

		private static PropertyInfo FindProperty(Type type, string propertyName, BindingFlags bindingFlags) {
			for (Type currentType = type; currentType != null; currentType = currentType.BaseType) {
				PropertyInfo property = currentType.GetProperties(bindingFlags | BindingFlags.DeclaredOnly)
					.FirstOrDefault(item => item.Name == propertyName && item.GetIndexParameters().Length == 0);
				if (property != null) {
					return property;
				}
			}
			return null;
		}

		private static PropertyInfo GetProperty(object source, string propertyName, BindingFlags bindingFlags) {
			ValidateUtilities.CheckArgumentNull(source, "source");
			ValidateUtilities.CheckArgumentNullOrEmpty(propertyName, "propertyName");
			Type type = source as Type ?? source.GetType();
			PropertyInfo property = FindProperty(type, propertyName, bindingFlags);
			if (property == null) {
				throw new ItemNotFoundException($"Property \"{propertyName}\" of type \"{type}\" is not found.");
			}
			return property;
		}

		private static object GetTarget(object source, PropertyInfo property) {
			MethodInfo getter = property.GetGetMethod(true);
			return getter != null && getter.IsStatic ? null : source;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the default value of the type: null for a reference type.
		/// </summary>
		public static object GetDefValue(Type type) {
			ValidateUtilities.CheckArgumentNull(type, "type");
			return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
		}

		/// <summary>
		/// Returns the value of the property, calling its getter whatever its access.
		/// </summary>
		public static object ForceGetValue(this PropertyInfo property, object source, object[] index = null) {
			ValidateUtilities.CheckArgumentNull(property, "property");
			// An override that holds only the setter takes the getter of the property it overrides.
			MethodInfo getter = property.GetGetMethod(true) ?? property.GetSetMethod(true)?.GetBaseDefinition()
				.DeclaringType.GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Public
					| BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.GetGetMethod(true);
			if (getter == null) {
				throw new InvalidOperationException($"Property \"{property.Name}\" has no getter.");
			}
			return getter.Invoke(getter.IsStatic ? null : source, BindingFlags.DoNotWrapExceptions, null, index, null);
		}

		/// <summary>
		/// Returns the value of the property of the object.
		/// </summary>
		public static object GetPropertyValue(this object source, string propertyName) {
			return GetPropertyValue(source, propertyName, DefaultBindingFlags);
		}

		/// <summary>
		/// Returns the value of the property of the object, searching the property by the binding flags.
		/// </summary>
		public static object GetPropertyValue(this object source, string propertyName, BindingFlags bindingFlags) {
			PropertyInfo property = GetProperty(source, propertyName, bindingFlags);
			return ForceGetValue(property, GetTarget(source, property));
		}

		/// <summary>
		/// Whether the object has the property.
		/// </summary>
		public static bool HasProperty(this object source, string propertyName) {
			return source != null && !string.IsNullOrEmpty(propertyName)
				&& FindProperty(source.GetType(), propertyName, DefaultBindingFlags) != null;
		}

		/// <summary>
		/// Gets the value of the property of the object. Returns false when the object has no such property.
		/// </summary>
		public static bool TryGetPropertyValue(this object source, string propertyName, out object value) {
			value = null;
			if (source == null || string.IsNullOrEmpty(propertyName)) {
				return false;
			}
			PropertyInfo property = FindProperty(source.GetType(), propertyName, DefaultBindingFlags);
			if (property == null || property.GetGetMethod(true) == null) {
				return false;
			}
			value = ForceGetValue(property, GetTarget(source, property));
			return true;
		}

		/// <summary>
		/// Returns the value at the path of properties, such as "Owner.Name", starting from the object. A null
		/// value on the way gives null.
		/// </summary>
		public static object GetPropertyValueByPath(object source, string propertyPath) {
			ValidateUtilities.CheckArgumentNullOrEmpty(propertyPath, "propertyPath");
			object value = source;
			foreach (string propertyName in propertyPath.Split('.')) {
				if (value == null) {
					return null;
				}
				value = GetPropertyValue(value, propertyName);
			}
			return value;
		}

		/// <summary>
		/// Sets the value of the property at the path of properties, such as "Owner.Name", starting from the
		/// object.
		/// </summary>
		public static void SetPropertyValue(this object source, string propertyPath, object value) {
			ValidateUtilities.CheckArgumentNull(source, "source");
			ValidateUtilities.CheckArgumentNullOrEmpty(propertyPath, "propertyPath");
			int lastDotIndex = propertyPath.LastIndexOf('.');
			object target = lastDotIndex < 0
				? source
				: GetPropertyValueByPath(source, propertyPath.Substring(0, lastDotIndex));
			ValidateUtilities.CheckArgumentNull(target, "propertyPath");
			string propertyName = propertyPath.Substring(lastDotIndex + 1);
			PropertyInfo property = GetProperty(target, propertyName, DefaultBindingFlags);
			MethodInfo setter = property.GetSetMethod(true);
			if (setter == null) {
				throw new InvalidOperationException($"Property \"{propertyName}\" has no setter.");
			}
			setter.Invoke(setter.IsStatic ? null : target, BindingFlags.DoNotWrapExceptions, null, new[] { value }, null);
		}

		/// <summary>
		/// Returns the property that the expression, such as "item => item.Name", reads.
		/// </summary>
		public static PropertyInfo GetPropertyInfo(LambdaExpression expression) {
			ValidateUtilities.CheckArgumentNull(expression, "expression");
			Expression body = expression.Body;
			while (body is UnaryExpression unaryExpression
					&& (unaryExpression.NodeType == ExpressionType.Convert
						|| unaryExpression.NodeType == ExpressionType.ConvertChecked)) {
				body = unaryExpression.Operand;
			}
			if (body is MemberExpression memberExpression && memberExpression.Member is PropertyInfo property) {
				return property;
			}
			throw new ArgumentException("The expression does not read a property.", "expression");
		}

		/// <summary>
		/// Returns a compiled delegate that calls the constructor of the type with the given parameter types:
		/// a Func of the parameter types that returns the type.
		/// </summary>
		public static Delegate GenerateNewInstanceFactory(Type type, Type[] parameterTypes) {
			ValidateUtilities.CheckArgumentNull(type, "type");
			parameterTypes = parameterTypes ?? Type.EmptyTypes;
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public |
				BindingFlags.NonPublic, null, parameterTypes, null);
			if (constructor == null) {
				throw new ItemNotFoundException($"Constructor of type \"{type}\" with the given parameters is not found.");
			}
			ParameterExpression[] parameters = parameterTypes.Select(Expression.Parameter).ToArray();
			return Expression.Lambda(Expression.New(constructor, parameters), parameters).Compile();
		}

		/// <summary>
		/// Calls the action for each property of the object that is marked with the attribute.
		/// </summary>
		public static void ApplyPropertyAction(object source, Type attributeType, Action<object, PropertyInfo> action) {
			ValidateUtilities.CheckArgumentNull(attributeType, "attributeType");
			ValidateUtilities.CheckArgumentNull(action, "action");
			if (source == null) {
				return;
			}
			foreach (PropertyInfo property in source.GetType().GetProperties(DefaultBindingFlags)) {
				if (property.IsDefined(attributeType, true)) {
					action(source, property);
				}
			}
		}

		/// <summary>
		/// Returns the type of the assembly that has the short name, or null.
		/// </summary>
		public static Type FindTypeByShortName(Assembly assembly, string shortName) {
			ValidateUtilities.CheckArgumentNull(assembly, "assembly");
			Type[] types;
			try {
				types = assembly.GetTypes();
			} catch (ReflectionTypeLoadException exception) {
				types = exception.Types.Where(type => type != null).ToArray();
			}
			return types.FirstOrDefault(type => type.Name == shortName);
		}

		#endregion

	}

	#endregion

}
