namespace DorraVex.Core.Process
{
	#region Using Directives

	using DorraVex.Common;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;

	#endregion

	#region Class: BaseProcessSchemaItem

	/// <summary>
	/// Base process element.
	/// </summary>
	[DesignModeGroup(Name = "Appearance")]
	[DesignModeProperty(Name = "TypeName", UsageType = DesignModeUsageType.None, MetaPropertyName = TypeNamePropertyName)]
	[DebuggerDisplay("Name = {Name} UId = {UId}")]
	[DesignModeProperty(Name = "UId", UsageType = DesignModeUsageType.NotVisible)]
	[DesignModeProperty(Name = "IsValid", UsageType = DesignModeUsageType.NotVisible, MetaPropertyName = IsValidMetaIndex)]
	public partial class BaseProcessSchemaItem : MetaItem, IFlowElementFactory, IFlowElement
	{

		#region Constructors: Protected

		/// <summary>
		/// New items start out valid, which matches the default value of true used when the flag is
		/// stored.
		/// </summary>
		protected BaseProcessSchemaItem() {
			IsValid = true;
		}

		protected BaseProcessSchemaItem(BaseProcessSchemaItem source) : base(source) {
			IsValid = source.IsValid;
		}

		#endregion

		#region Constants: Private

		private const string IsValidMetaIndex = "BL11";
		internal const string TypeNamePropertyName = "BL1";

		#endregion

		#region Fields: Private

		private Type _type;

		#endregion

		#region Properties: Protected

		/// <summary>
		/// The runtime type is looked up once and cached, so TypeName on a subclass gives the
		/// subclass's full name.
		/// </summary>
		protected Type Type => _type ?? (_type = GetType());

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			// The validity key is handled here and every other key goes to the base class.
			if (reader.CurrentName == IsValidMetaIndex) {
				IsValid = reader.GetBoolValue();
			} else {
				base.ApplyMetaDataValue(reader);
			}
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			// The copy is always a BaseProcessSchemaItem; subclasses need their own Clone to keep
			// their type.
			return new BaseProcessSchemaItem(this);
		}

		/// <summary>
		/// Fully-qualified name of element class.
		/// </summary>
		public virtual string TypeName {
			get {
				return Type.FullName;
			}
		}

		/// <summary>
		/// Indicates element's conformity to declared meta.
		/// </summary>
		[MetaTypeProperty("{67DADC8C-4552-4A9D-B9B0-EE477DE0AA58}", DefValue = true)]
		public bool IsValid { get; set; }

		/// <summary>
		/// Writes process element meta-data.
		/// </summary>
		public override void WriteMetaData(DataWriter writer) {
			// The type name is written first, so a reader meets it before the rest and can build
			// the right subclass.
			writer.WriteValue(TypeNamePropertyName, TypeName, string.Empty);
			base.WriteMetaData(writer);
			// A true flag equals the default passed here, so only invalid items need to store it.
			writer.WriteValue(IsValidMetaIndex, IsValid, true);
		}

		public override string ToString() {
			return string.Format("Name = {0} UId = {1}", Name, UId);
		}

		/// <summary>
		/// Creates the element of the flow schema for the item. An item of a kind that has no flow
		/// element does not support it.
		/// </summary>
		/// <param name="flowSchema">Flow schema.</param>
		public virtual FlowElement CreateFlowElement(FlowSchema flowSchema) {
			throw new NotSupportedException(TypeName);
		}

		/// <summary>
		/// Adds only this item; derived types can override it to add nested meta items as well.
		/// </summary>
		public virtual void GetMetaItems(ICollection<IMetaItem> metaItems) {
			metaItems.Add(this);
		}
		#endregion
	}
	#endregion
}
