/*
 * Maps business rule element classes to BusinessRuleElementType values in both directions using
 * one fixed table, and creates elements from an enum value. Each lookup scans the table in order
 * and returns the first match. An unmapped input gives null or UndefinedType rather than an
 * exception. CreateBusinessRuleElement resolves the class through FindTypeByEnumType, instantiates
 * it and assigns the given entity schema.
 */
using System;
using System.Linq;
using DorraVex.Core.BusinessRules.Meta.Concrete.Actions;
using DorraVex.Core.BusinessRules.Meta.Concrete.Conditions;
using DorraVex.Core.BusinessRules.Meta.Concrete.Expressions;
using DorraVex.Core.Entities;

namespace DorraVex.Core.BusinessRules.Meta.Concrete
{
	static class BusinessRuleElementFactory
	{

		#region Class: BusinessRuleElementFactorySettings

		private class BusinessRuleElementFactorySettings
		{

			public Type Type {
				get; set;
			}

			public BusinessRuleElementType EnumType {
				get; set;
			}

		}

		#endregion

		#region Fields: Private

		/// <summary>
		/// Five class/enum pairs; a new element kind needs an entry here, or both lookups and
		/// creation treat it as unknown.
		/// </summary>
		private static BusinessRuleElementFactorySettings[] _settings = new BusinessRuleElementFactorySettings[] {
			new BusinessRuleElementFactorySettings() {
				Type = typeof(ConstantBusinessRuleExpression),
				EnumType = BusinessRuleElementType.ConstantBusinessRuleExpression
			},
			new BusinessRuleElementFactorySettings() {
				Type = typeof(ColumnBusinessRuleExpression),
				EnumType = BusinessRuleElementType.ColumnBusinessRuleExpression
			},
			new BusinessRuleElementFactorySettings() {
				Type = typeof(ComparisonBusinessRuleCondition),
				EnumType = BusinessRuleElementType.ComparisonBusinessRuleCondition
			},
			new BusinessRuleElementFactorySettings() {
				Type = typeof(BusinessRuleConditionGroup),
				EnumType = BusinessRuleElementType.BusinessRuleConditionGroup
			},
			new BusinessRuleElementFactorySettings() {
				Type = typeof(DefaultValueBusinessRuleAction),
				EnumType = BusinessRuleElementType.DefaultValueBusinessRuleAction
			}
		};

		#endregion

		#region Methods: Public

		public static Type FindTypeByEnumType(BusinessRuleElementType enumType) {
			var setting = _settings.FirstOrDefault(x => x.EnumType == enumType);
			if (setting == null) {
				return null;
			}
			return setting.Type;
		}

		public static BusinessRuleElementType FindEnumTypeByType(Type type) {
			// Compares types exactly, so a subclass of a listed class is not matched and yields
			// UndefinedType.
			var setting = _settings.FirstOrDefault(x => x.Type == type);
			if (setting == null) {
				return BusinessRuleElementType.UndefinedType;
			}
			return setting.EnumType;
		}

		public static TBaseBusinessRuleElement CreateBusinessRuleElement<
				TBaseBusinessRuleElement>(
					BusinessRuleElementType enumType, EntitySchema entitySchema)
					where TBaseBusinessRuleElement : BaseBusinessRuleElement {
			var type = BusinessRuleElementFactory.FindTypeByEnumType(enumType);
			if (type == null) {
				// An enum value with no table entry returns null, because the constraint makes the
				// type argument a class.
				return default(TBaseBusinessRuleElement);
			}
			// Activator needs a public parameterless constructor on the mapped class; the as-cast
			// gives null if that class is not a TBaseBusinessRuleElement.
			var businessRuleElement = Activator.CreateInstance(type) as TBaseBusinessRuleElement;
			businessRuleElement.EntitySchema = entitySchema;
			return businessRuleElement;
		}

		#endregion

	}
}
