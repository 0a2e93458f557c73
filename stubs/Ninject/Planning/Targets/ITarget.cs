// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Planning.Targets
{
	using System;

	/// <summary>
	/// A place that receives an injected value.
	/// </summary>
	public interface ITarget
	{

		#region Properties: Public

		/// <summary>
		/// The name of the target.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// The type of the target.
		/// </summary>
		Type Type { get; }

		#endregion

	}
}
