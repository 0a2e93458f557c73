// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Planning.Targets
{
	using System;
	using System.Reflection;

	/// <summary>
	/// A constructor parameter as injection target.
	/// </summary>
	public class ParameterTarget : ITarget
	{

		#region Constructors: Public

		public ParameterTarget(ParameterInfo parameter) {
			Name = parameter.Name;
			Type = parameter.ParameterType;
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public string Name { get; }

		/// <inheritdoc />
		public Type Type { get; }

		#endregion

	}
}
