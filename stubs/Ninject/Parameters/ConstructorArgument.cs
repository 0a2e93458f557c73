// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Parameters
{
	using System;
	using Ninject.Activation;
	using Ninject.Planning.Targets;

	/// <summary>
	/// A constructor argument matched by parameter name.
	/// </summary>
	public class ConstructorArgument : IParameter
	{

		#region Fields: Private

		private readonly object _value;

		#endregion

		#region Constructors: Public

		public ConstructorArgument(string name, object value) : this(name, value, false) {
		}

		public ConstructorArgument(string name, object value, bool shouldInherit) {
			Name = name;
			_value = value;
			ShouldInherit = shouldInherit;
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public string Name { get; }

		/// <inheritdoc />
		public bool ShouldInherit { get; }

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public bool AppliesToTarget(IContext context, ITarget target) {
			return string.Equals(Name, target.Name, StringComparison.Ordinal);
		}

		/// <inheritdoc />
		public object GetValue(IContext context, ITarget target) {
			return _value;
		}

		#endregion

	}
}
