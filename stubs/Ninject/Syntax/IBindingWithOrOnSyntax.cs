// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Syntax
{
	/// <summary>
	/// The syntax after a binding is named.
	/// </summary>
	public interface IBindingWithOrOnSyntax<T> : IBindingSyntax
	{
	}
}
