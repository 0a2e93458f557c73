/*
 * Names the service, optionally under Name, that DefaultBinder binds the marked class to;
 * repeatable.
 */
using System;

namespace DorraVex.Core.Factories
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class DefaultBindingAttribute : Attribute
	{
		public DefaultBindingAttribute(Type service) {
			Service = service;
		}

		public Type Service { get; }

		public string Name { get; set; }
	}
}
