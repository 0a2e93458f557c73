/*
 * Marks a method with an integer order value, which is zero when no argument is given.
 */
namespace DorraVex.Core.Attributes
{
	using System;

	/// <summary>
	/// One per method, and overriding methods inherit it when lookups ask for inherited attributes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class OrderAttribute : Attribute
	{

		private readonly int _order;

		public OrderAttribute(int order = 0) {
			_order = order;
		}

		public int Order => _order;
	}

}
