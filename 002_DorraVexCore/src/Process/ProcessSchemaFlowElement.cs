/*
 * Base class for elements placed inside a process flow. It adds an expanded flag, a size and an
 * image list and name to the base element, and resolves its container and image URI lazily.
 * ContainerUId controls membership: when an element that already has a non-empty container id gets
 * a different non-empty id, it is removed from its old group and container and added again through
 * AddToProcessSchema. Container is worked out from ContainerUId on first use and cached. ImageUri
 * is built on first read after ImageList or ImageName changes, once InitializeProperties has
 * filled in defaults. Metadata uses short keys, while UI data uses plain property names.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Drawing;
	using DorraVex.Common;

	#region Class: ProcessSchemaFlowElement

	[DesignModeProperty(
		Name = "IsExpanded",
		UsageType = DesignModeUsageType.NotVisible,
		MetaPropertyName = IsExpandedPropertyName)]
	[DesignModeProperty(
		Name = "Size",
		UsageType = DesignModeUsageType.None,
		MetaPropertyName = SizePropertyName)]
	[DesignModeProperty(
		Name = "ImageList",
		UsageType = DesignModeUsageType.None,
		MetaPropertyName = ImageListPropertyName)]
	[DesignModeProperty(
		Name = "ImageName",
		UsageType = DesignModeUsageType.None,
		MetaPropertyName = ImageNamePropertyName)]
	public class ProcessSchemaFlowElement : ProcessSchemaBaseElement
	{

		#region Constants: Private

		/// <summary>
		/// Meta keys for the four design properties; ApplyMetaDataValue must read the same keys
		/// that WriteMetaData writes.
		/// </summary>
		private const string IsExpandedPropertyName = "BN1";
		private const string SizePropertyName = "BN2";
		private const string ImageListPropertyName = "BN3";
		private const string ImageNamePropertyName = "BN4";
		
		#endregion

		#region Fields: Private

		/// <summary>
		/// Container state: the stored id, whether _container has been resolved, and the resolved
		/// container itself.
		/// </summary>
		private Guid _containerUId;
		private bool _isContainerInitialized;
		private IProcessSchemaFlowElementsContainer _container;

		#region ImageUri

		/// <summary>
		/// Setting ImageList or ImageName clears _isImageUriInitialized, so ImageUri is rebuilt on
		/// its next read.
		/// </summary>
		private string _imageList;
		private string _imageName;
		private bool _isImageUriInitialized;
		private string _imageUri;

		#endregion

		#endregion

		#region Constructors: Public

		public ProcessSchemaFlowElement() { }

		public ProcessSchemaFlowElement(ProcessSchema processSchema) : base(processSchema) { }

		/// <summary>
		/// The cached URI is copied, but the ImageList and ImageName setters above have already
		/// cleared the initialized flag, so the first ImageUri read on the copy rebuilds it anyway.
		/// </summary>
		public ProcessSchemaFlowElement(ProcessSchemaFlowElement source) : base(source) {
			IsExpanded = source.IsExpanded;
			Size = source.Size;
			ImageList = source.ImageList;
			ImageName = source.ImageName;
			_imageUri = source._imageUri;
		}

		#endregion

		#region Properties: Public

		public override Guid ContainerUId {
			get {
				return _containerUId;
			}
			// Cases, in order. An unchanged value does nothing. If the current id is empty, the
			// new id is only stored and the cached container dropped. Clearing to Guid.Empty only
			// stores the empty id and keeps the cached container and membership. Otherwise the
			// element leaves its old group and container and joins the new one. Example: moving
			// from container A to B removes it from A's FlowElements, resets the cache, and
			// AddToProcessSchema then resolves B.
			set {
				if (Equals(value, _containerUId)) {
					return;
				}
				if (Guid.Empty.Equals(_containerUId)) {
					_containerUId = value;
					_isContainerInitialized = false;
					return;
				}
				if (Guid.Empty.Equals(value)) { 
					_containerUId = value;
					return;
				}
				// The group is looked up by the old id, before it is replaced below.
				if (ProcessSchema.GetBaseElementByUId(_containerUId) is ProcessSchemaGroup groupContainer) {
					groupContainer.CategorizedFlowElements.Remove(this);
				}
				// Container still yields the old container here, because the cache is reset only
				// afterwards.
				Container.FlowElements.Remove(this);
				_containerUId = value;
				_isContainerInitialized = false;
				// Needs ProcessSchema set, since the new container and group are found through it.
				AddToProcessSchema();
			}
		}
		
		public IProcessSchemaFlowElementsContainer Container {
			get {
				// Cached result. Most ContainerUId changes reset it, and the Container setter
				// assigns it directly without any lookup.
				if (_isContainerInitialized) {
					return _container;
				}
				// For a sequence flow the process schema is assigned first, but the id check below
				// always runs next and its result is the one kept.
				if (this is ProcessSchemaSequenceFlow) {
					_container = ProcessSchema;
				}
				if (ContainerUId.Equals(ProcessSchema.UId)) {
					_container = ProcessSchema;
				} else {
					// An id that matches no element returns null without caching, so the next read
					// tries the lookup again.
					var baseContainer = ProcessSchema.FindBaseElementByUId(ContainerUId);
					if (baseContainer == null) {
						return null;
					}
					// A found element that is not a flow elements container falls back to the
					// process schema.
					_container = baseContainer as IProcessSchemaFlowElementsContainer ?? ProcessSchema;
				}
				_isContainerInitialized = true;
				return _container;
			}
			set {
				_container = value;
				_isContainerInitialized = true;
			}
		}
		
		[MetaTypeProperty("{DBA9DEA7-A6C7-48c2-A580-2F18E6B525BB}", DefValue = false)]
		public virtual bool IsExpanded { get; set; }
		
		/// <summary>
		/// Gets or sets size of the schema element.
		/// </summary>
		[MetaTypeProperty("{202B9C09-C34C-4a23-A664-45C2F0704BF7}")]
		public Size Size { get; set; }

		[MetaTypeProperty("{D4587050-3AC0-469f-81A6-F457731DD348}", DefValue = "")]
		public string ImageList {
			get {
				return _imageList;
			}
			set {
				_imageList = value;
				_isImageUriInitialized = false;
			}
		}

		[MetaTypeProperty("{371235C1-2C22-44f4-A77B-1DE475658ADA}", DefValue = "")]
		public string ImageName {
			get {
				return _imageName;
			}
			set {
				_imageName = value;
				_isImageUriInitialized = false;
			}
		}
		
		public virtual string ImageUri {
			get {
				// Rebuilding calls InitializeProperties, which may set ImageName or ImageList;
				// their setters clear the flag, so it is set true only after that call. If
				// ImageName is empty, the previous _imageUri is kept, possibly null.
				if (!_isImageUriInitialized) {
					InitializeProperties();
					if (!string.IsNullOrEmpty(ImageName)) {
						_imageUri = ImageUrlBuilder.GetImageUrl(ImageList, ImageName, "res");
					}
					_isImageUriInitialized = true;
				}
				return _imageUri;
			}
		}

		public virtual bool IsToken {
			get {
				return false;
			}
		}

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
			case IsExpandedPropertyName:
				IsExpanded = reader.GetBoolValue();
				break;
			case SizePropertyName:
				Size = reader.GetValue<Size>();
				break;
			case ImageListPropertyName:
				ImageList = reader.GetStringValue();
				break;
			case ImageNamePropertyName:
				ImageName = reader.GetStringValue();
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Only IsExpanded and Size are read from UI data here; the image values come from
		/// metadata.
		/// </summary>
		protected override void ApplyUIDataValue(DataReader reader) {
			base.ApplyUIDataValue(reader);
			switch (reader.CurrentName) {
				case "IsExpanded":
					IsExpanded = reader.GetBoolValue();
					break;
				case "Size":
					Size = reader.GetValue<Size>();
					break;
			}
		}

		/// <summary>
		/// Virtual step that returns true without doing anything.
		/// </summary>
		protected virtual bool InternalExecute(ProcessExecutingContext context) {
			return true;
		}

		/// <inheritdoc />
		internal override void InitializeProperties() {
			base.InitializeProperties();
			
			// An empty list falls back to "DorraVex.Core", so the URI is built against that list.
			if (string.IsNullOrEmpty(ImageList)) {
				ImageList = "DorraVex.Core";
			}
		}
		#endregion

		#region Methods: Internal

		/// <summary>
		/// Creates the sequence flow of the flow schema for the schema element.
		/// </summary>
		/// <param name="flowSchema">Flow schema.</param>
		internal virtual SequenceFlow CreateSequenceFlowElement(FlowSchema flowSchema) {
			// Throws on a null flow schema, then creates a sequence flow from this element's UId
			// and Name.
			ValidateUtilities.CheckArgumentNull(flowSchema, "flowSchema");
			return flowSchema.CreateSequenceFlow(UId, Name);
		}

		#endregion

		#region Methods: Public
		
		/// <summary>
		/// Expects Container to resolve, because a ContainerUId that matches no element makes
		/// Container null. When the container is a group, the element is also added to the group's
		/// categorized list.
		/// </summary>
		public override void AddToProcessSchema() {
			Container.FlowElements.Add(this);
			if (ProcessSchema.GetBaseElementByUId(ContainerUId) is ProcessSchemaGroup group) {
				group.CategorizedFlowElements.Add(this);
			}
		}

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(IsExpandedPropertyName, IsExpanded, false);
			writer.WriteValue(SizePropertyName, typeof(Size), Size, Size.Empty);
			// Null image values are written as empty strings, the same as the default passed.
			writer.WriteValue(ImageListPropertyName, ImageList ?? string.Empty, string.Empty);
			writer.WriteValue(ImageNamePropertyName, ImageName ?? string.Empty, string.Empty);
		}

		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			writer.WriteValue("IsExpanded", IsExpanded, false);
			writer.WriteValue("Size", typeof(Size), Size, Size.Empty);
			// Reading ImageUri here may run InitializeProperties and so change ImageList and
			// ImageName.
			writer.WriteValue("ImageUri", ImageUri ?? string.Empty, string.Empty);
		}

		public override void WriteUIPropertyData(DataWriter writer, string propertyName) {
			base.WriteUIPropertyData(writer, propertyName);
			switch (propertyName) {
				case "IsExpanded":
					writer.WriteValue("IsExpanded", IsExpanded, false);
					return;
				case "Size":
					writer.WriteValue("Size", typeof(Size), Size, Size.Empty);
					return;
				case "ImageUri":
					writer.WriteValue("ImageUri", ImageUri ?? string.Empty, string.Empty);
					return;
				default:
					break;
			}
		}

		public override object Clone() => new ProcessSchemaFlowElement(this);
		
		#endregion

	}
	#endregion
}
