/*
 * Defines a process-style parameter for client unit schemas. It reads its data type, reference
 * schema, caption and flags from stored metadata under the keys in ApplyMetaDataValue. Its
 * DesignModeProperty attribute hides IsResult from the designer.
 */
namespace DorraVex.Core
{
	using DorraVex.Common;
	using DorraVex.Core.Process;
	using DorraVex.Core.Entities;
	using System;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// Параметр схемы клиентского юнита.
	/// </summary>
	[MetaType("{9A18C329-E55D-4F44-A03E-E37293095667}")]
	[DesignModeClass(DefNamePrefix = "Parameter")]
	[DesignModeProperty(Name = "IsResult", Group = "Behaviour", UsageType = DesignModeUsageType.None)]
	public class ClientUnitSchemaParameter : ProcessSchemaParameter
	{
		#region Fields: Protected

		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
			Justification = "Matches Specifications: Optimization of query")]
		protected Guid _defaultDataValueTypeUId = Guid.Empty;

		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
			Justification = "Matches Specifications: Optimization of query")]
		protected Guid _defaultReferenceSchemaUId = Guid.Empty;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ClientUnitSchemaParameter"/>.
		/// </summary>
		public ClientUnitSchemaParameter()
		{
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ClientUnitSchemaParameter"/>.
		/// </summary>
		public ClientUnitSchemaParameter(ClientUnitSchemaParameter source) : base(source)
		{
			// The base copy handles inherited state. The manager is copied here because this type
			// overrides DataValueTypeManager with its own auto-property.
			DataValueTypeManager = source.DataValueTypeManager;
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public override DataValueTypeManager DataValueTypeManager { get; set; }
		#endregion

		#region Methods: Protected

		/// <summary>
		/// Записывает значение свойства объекта через <see cref="DataReader"/>
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader)
		{
			// Inherited keys are handled first. The five keys below map to DataValueTypeUId,
			// ReferenceSchemaUId, the caption value, IsResult and IsRequired; any other key is
			// ignored here.
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName)
			{
				case "HX3":
					DataValueTypeUId = reader.GetGuidValue();
					break;
				case "HX4":
					ReferenceSchemaUId = reader.GetGuidValue();
					break;
				case "HX5":
					// Only the value of the existing Caption object is set, so Caption must
					// already exist when this key is read.
					Caption.Value = reader.GetStringValue();
					break;
				case "HX6":
					IsResult = reader.GetBoolValue();
					break;
				case "HX7":
					IsRequired = reader.GetBoolValue();
					break;
			}
		}

		/// <inheritdoc />
		public override object Clone()
		{
			// Returns this type rather than the base parameter type, so the copy keeps the
			// overridden manager.
			return new ClientUnitSchemaParameter(this);
		}

		#endregion
	}
}
