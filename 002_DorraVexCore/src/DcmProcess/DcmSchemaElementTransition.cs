/*
 * Points at a process element by ElementUId and resolves it, and its container as the source,
 * through the parent schema's BaseElements. ElementUId is the only value added to the base
 * metadata, and it is omitted when empty. A transition is valid when ElementUId is non-empty, and
 * CheckIsValid turns a failed Validate into a ValidateException.
 */
namespace DorraVex.Core.DcmProcess
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.Process;

	/// <summary>
	/// Presents element transition in process.
	/// </summary>
	[MetaType("{E6C709AA-FFBD-4926-AB92-C94A7E67D0A7}")]
	[DesignModeProperty(Name = "TypeName",
		MetaPropertyName = "BL1")]
	[DesignModeProperty(Name = "ElementUId",
		MetaPropertyName = "IO1")]
	public class DcmSchemaElementTransition : BaseProcessSchemaItem
	{
		#region Fields: Protected

		protected const string ElementUIdPropertyName = "IO1";

		#endregion

		#region Constructor: Protected

		protected DcmSchemaElementTransition(DcmSchemaElementTransition source) : base(source) {
			ElementUId = source.ElementUId;
		}

		#endregion

		#region Constructors: Public

		public DcmSchemaElementTransition() { }

		#endregion
		#region Properties: Public

		[MetaTypeProperty("{CE73CB42-371C-480E-B006-81BE012C0643}")]
		public Guid ElementUId {
			get; set;
		}

		/// <summary>
		/// Gets the link activity process.
		/// </summary>
		public BaseProcessSchemaElement TargetElement {
			get { return FindElement(ElementUId); }
		}

		/// <summary>
		/// Gets the source activity element.
		/// </summary>
		public virtual BaseProcessSchemaElement SourceElement {
			get {
				// When no element matches ElementUId, the container lookup is made with
				// Guid.Empty.
				Guid containerUId = TargetElement != null ? TargetElement.ContainerUId : Guid.Empty;
				return FindElement(containerUId);
			}
		}

		/// <summary>
		/// Checks whether transition is default.
		/// </summary>
		public virtual bool IsDefault {
			get {
				return false;
			}
		}

		#endregion
		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			// Base values are applied first; this override handles only the ElementUId key.
			base.ApplyMetaDataValue(reader);
			if (reader.CurrentName != ElementUIdPropertyName) {
				return;
			}
			ElementUId = reader.GetGuidValue();
		}

		protected virtual void CheckIsValid() {
			if (Validate()) {
				return;
			}
			// The message names the target element when it resolves, otherwise the GUID text of
			// ElementUId.
			string elementName = TargetElement != null ? TargetElement.Name : ElementUId.ToString();
			string messageTemplate = new LocalizableString("DorraVex.Core",
				"DcmSchema.Exception.NotValid.Transitions");
			string message = string.Format(messageTemplate, elementName);
			throw new ValidateException(message);
		}

		#endregion
		#region Methods: Protected

		protected BaseProcessSchemaElement FindElement(Guid elementUId) {
			// ParentMetaSchema must be a BaseProcessSchema, or the cast throws.
			return ((BaseProcessSchema)ParentMetaSchema).BaseElements.FindByUId(elementUId);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new DcmSchemaElementTransition(this);
		}

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(ElementUIdPropertyName, ElementUId, Guid.Empty);
		}

		public virtual bool Validate() {
			return ElementUId.IsNotEmpty();
		}

		#endregion
	}
}
