/*
 * Shared listener with no overrides, so every event handler runs the base class's empty method.
 */
using System;

namespace DorraVex.Core.Entities.Events
{
	/// <summary>
	/// Provides null logic.
	/// </summary>
	public class NullableEntityEventListener : BaseEntityEventListener
	{
		private static readonly Lazy<NullableEntityEventListener> _instance = new Lazy<NullableEntityEventListener>();

		public static BaseEntityEventListener Instance => _instance.Value;
	}
}
