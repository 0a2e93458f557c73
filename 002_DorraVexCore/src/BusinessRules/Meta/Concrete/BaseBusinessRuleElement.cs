/*
 * Base for business rule elements that carry an entity schema and serialize child elements through
 * a BusinessRuleElementWrapper. WriteWrappedValue and ReadWrappedValue are counterparts: both
 * build the wrapper with this element's EntitySchema. One sets the child as Data and writes its
 * metadata. The other reads metadata into an empty wrapper and returns the Data it restored.
 */
using DorraVex.Core.BusinessRules.Meta.Abstract;
using DorraVex.Core.Entities;

namespace DorraVex.Core.BusinessRules.Meta.Concrete
{
	#region Class: BaseBusinessRuleElement

	abstract class BaseBusinessRuleElement : MetaItem
	{

		protected BaseBusinessRuleElement(): base() {}
		/// <summary>
		/// Copies only the schema reference here; everything else is copied by the MetaItem base.
		/// </summary>
		protected BaseBusinessRuleElement(BaseBusinessRuleElement source) : base(source) {
			EntitySchema = source.EntitySchema;
		}

		public EntitySchema EntitySchema { get; set; }

		protected void WriteWrappedValue<TBaseBusinessRuleElement>(
			DorraVex.Common.DataWriter writer, TBaseBusinessRuleElement businessRuleElement)
			where TBaseBusinessRuleElement : BaseBusinessRuleElement {
			var wrappedValue = new BusinessRuleElementWrapper<TBaseBusinessRuleElement>() {
				EntitySchema = this.EntitySchema, Data = businessRuleElement
			};
			wrappedValue.WriteMetaData(writer);
		}

		protected TBaseBusinessRuleElement ReadWrappedValue<
			TBaseBusinessRuleElement>(DorraVex.Common.DataReader reader)
			where TBaseBusinessRuleElement : BaseBusinessRuleElement {
			// EntitySchema is set before ReadMetaData, so the wrapper already has the schema while
			// it reads.
			var wrappedValue = new BusinessRuleElementWrapper<TBaseBusinessRuleElement>() {
				EntitySchema = this.EntitySchema
			};
			wrappedValue.ReadMetaData(reader);
			return wrappedValue.Data;
		}

	}

	#endregion

}
