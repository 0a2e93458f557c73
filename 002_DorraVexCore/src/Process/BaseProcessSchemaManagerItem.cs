using DorraVex.Common;
using DorraVex.Core.Factories;
using DorraVex.Core.Process.Configuration;
using DorraVex.Core.Process.Models;
using DorraVex.Security;
using System;


namespace DorraVex.Core.Process
{
	#region Class: BaseProcessSchemaManagerItem<TBaseProcessSchema>

	/// <summary>
	/// Represents a process schema manager item.
	/// </summary>
	public class BaseProcessSchemaManagerItem<TBaseProcessSchema> : SchemaManagerItem<TBaseProcessSchema>, IBaseProcessSchemaManagerItem
		where TBaseProcessSchema : BaseProcessSchema, ISchemaManagerSchema<TBaseProcessSchema>
	{

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="manager">Schema manager.</param>
		public BaseProcessSchemaManagerItem(SchemaManager<TBaseProcessSchema> manager) : base(manager) {
			// The base constructor does not set a descriptor, so each item starts with an empty
			// one of its own.
			Descriptor = new SchemaManagerItemDescriptor();
		}

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="source">The metadata manager element process schema that allows you to perform operations on schemas.</param>
		/// <param name="isShallowClone">Indicates whether a clone is being created based on the schema process.</param>
		public BaseProcessSchemaManagerItem(ISchemaManagerItem<TBaseProcessSchema> source, bool isShallowClone = false) : base(source, isShallowClone) {
			// Clones keep the descriptor copied by the base constructor, or get an empty one if none was copied.
			Descriptor = Descriptor ?? new SchemaManagerItemDescriptor();
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Explicit implementation exposes the typed instance through the non-generic interface;
		/// the constraint guarantees the cast succeeds.
		/// </summary>
		BaseProcessSchema IBaseProcessSchemaManagerItem.Instance => (BaseProcessSchema)Instance;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Indicates whether to use the schema instance retrieved from the metadata storage.
		/// </summary>
		public virtual bool UseInstanceFromMetaData => true;

		#endregion

		#region Methods: Public

		public override object Clone() {
			// A full clone; CloneShallow passes true so the base constructor copies less.
			return new BaseProcessSchemaManagerItem<TBaseProcessSchema>(this);
		}

		public override object CloneShallow() {
			return new BaseProcessSchemaManagerItem<TBaseProcessSchema>(this, true);
		}

		/// <summary>
		/// Performs schema checks.
		/// </summary>
		/// <exception cref="System.ArgumentException">The schema has invalid values.</exception>
		public virtual void Verify() {
			// Verifies as if no particular start type applies.
			Verify(ProcessStartType.None);
		}

		/// <summary>
		/// Performs schema checks.
		/// </summary>
		/// <param name="startType">The process start type</param>
		/// <exception cref="System.ArgumentException">The schema has invalid values.</exception>
		public virtual void Verify(ProcessStartType startType) {
			// Delegates all checks to the schema instance, which throws ArgumentException on
			// invalid values.
			Instance.Verify(startType);
		}

		/// <summary>
		/// Returns the process activity state.
		/// </summary>
		/// <returns>True if the process is active, otherwise false.</returns>
		public virtual bool GetIsEnabled() {
			// The active state comes from the schema instance, not from this item.
			return Instance.GetIsEnabled();
		}

		#endregion

	}

	#endregion

}
