// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Parameters
{
	using Ninject.Activation;
	using Ninject.Planning.Targets;

	/// <summary>
	/// A value passed to an activation.
	/// </summary>
	public interface IParameter
	{

		#region Properties: Public

		/// <summary>
		/// The name of the parameter.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Whether the parameter passes on to the activations of the dependencies.
		/// </summary>
		bool ShouldInherit { get; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns whether the parameter gives the value of the target.
		/// </summary>
		bool AppliesToTarget(IContext context, ITarget target);

		/// <summary>
		/// Returns the value for the target.
		/// </summary>
		object GetValue(IContext context, ITarget target);

		#endregion

	}
}
