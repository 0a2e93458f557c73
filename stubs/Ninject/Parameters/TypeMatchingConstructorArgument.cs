// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Parameters
{
	using System;
	using Ninject.Activation;
	using Ninject.Planning.Targets;

	/// <summary>
	/// A constructor argument matched by parameter type.
	/// </summary>
	public class TypeMatchingConstructorArgument : IParameter
	{

		#region Fields: Private

		private readonly Type _type;
		private readonly Func<IContext, ITarget, object> _valueCallback;

		#endregion

		#region Constructors: Public

		public TypeMatchingConstructorArgument(Type type, Func<IContext, ITarget, object> valueCallback,
				bool shouldInherit = false) {
			_type = type;
			_valueCallback = valueCallback;
			ShouldInherit = shouldInherit;
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public string Name => _type.FullName;

		/// <inheritdoc />
		public bool ShouldInherit { get; }

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public bool AppliesToTarget(IContext context, ITarget target) {
			return target.Type == _type;
		}

		/// <inheritdoc />
		public object GetValue(IContext context, ITarget target) {
			return _valueCallback(context, target);
		}

		#endregion

	}
}
