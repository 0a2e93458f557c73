/*
 * Holds campaign flow elements, linking each inserted element to the owning CampaignSchema and
 * unlinking removed ones. Duplicates are built either by cloning each element or, given a target
 * schema, by copying each element with a map from old UIds to new Guids.
 */
using System;
using System.Linq;
using DorraVex.Common;
using DorraVex.Core.Process;
namespace DorraVex.Core.Campaign
{
	public class FlowElementCollection : BaseProcessSchemaFactoryMetaItemCollection<CampaignSchemaElement>
	{
		private readonly IFlowElementsContainer _container;
		public FlowElementCollection() { }

		public FlowElementCollection(IFlowElementsContainer container) {
			_container = container;
		}

		public FlowElementCollection(FlowElementCollection source) : this(source, null) { }

		public FlowElementCollection(FlowElementCollection source, CampaignSchema schema) {
			// Each element's Copy gets this old-to-new UId map; ToDictionary throws if two source
			// elements share a UId.
			var dict = source.Items.ToDictionary(x => x.UId, y => Guid.NewGuid());
			if (schema == null) {
				// Without a target schema, elements are cloned and the Guid map goes unused.
				source.ForEach(item => {
					Add(item.Clone() as CampaignSchemaElement);
				});
			} else {
				source.ForEach(item => {
					Add(item.Copy(dict, schema) as CampaignSchemaElement);
				});
			}
		}

		public IFlowElementsContainer Container {
			get {
				return _container;
			}
		}

		protected override void InsertItem(int index, CampaignSchemaElement item) {
			if ((ParentMetaSchema is CampaignSchema parentSchema)) {
				item.ParentSchema = parentSchema;
			}
			base.InsertItem(index, item);
		}

		protected override void RemoveItem(int index) {
			// The element is read before removal because the index no longer reaches it
			// afterwards.
			CampaignSchemaElement elem = this[index];
			base.RemoveItem(index);
			elem.ParentMetaSchema = null;
		}

		protected override CampaignSchemaElement CreateItemInstance(string typeName) {
			Type type = Type.GetType(typeName);
			// A type name that does not resolve falls back to a plain CampaignSchemaElement.
			if (type == null) {
				return new CampaignSchemaElement();
			}
			return (CampaignSchemaElement)Activator.CreateInstance(type);
		}

		public object Clone() {
			return new FlowElementCollection(this);
		}

		public FlowElementCollection Copy(CampaignSchema schema) {
			return new FlowElementCollection(this, schema);
		}
	}
}
