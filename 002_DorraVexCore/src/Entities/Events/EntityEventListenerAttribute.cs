using System;

namespace DorraVex.Core.Entities.Events
{
	/// <summary>
	/// Represents options of using listener <see cref="EntityEventListener"/>.
	/// </summary>
	/// <example>Sample of using.
	/// <code language="C#">
	/// [EntityEventListener(SchemaName = "Contact")]
	/// public partial class ContactEventListener : BaseEntityEventListener
	///	{
	///     public override void OnSaved(object sender, EntityAfterEventArgs e) {
	///         &lt;Do something&gt;
	///     }
	/// }
	/// </code>
	/// </example>
	/// <seealso cref="EntityEvent"/>
	/// <seealso cref="EntityEventListener"/>
	/// <seealso cref="OperationType"/>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class EntityEventListenerAttribute : Attribute
	{
		/// <summary>
		/// Gets or sets value indicates whether this listener is used for all entities.
		/// </summary>
		public bool IsGlobal { get; set; }

		/// <summary>
		/// Gets or sets schema entity listener. Required property in case of <see cref="IsGlobal"/> equal false.
		/// </summary>
		public string SchemaName { get; set; } = string.Empty;
	}
}
