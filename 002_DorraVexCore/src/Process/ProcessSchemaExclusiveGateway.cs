/*
 * Models an exclusive gateway that stores an extra DefaultUId in metadata under its own key and
 * uses one fixed image. Every constructor calls Initialize, which sets the BPMN short name "EG"
 * and the element manager item identifier, and the copy constructor also copies DefaultUId.
 */
namespace DorraVex.Core.Process {
    using System;
    using Common;

    #region Class: ProcessSchemaExclusiveGateway

    [DesignModeClass(DefNamePrefix = "ExclusiveGateway", DefCaptionPrefix = "")]
    [DesignModeProperty(
        Name = "DefaultUId",
        UsageType = DesignModeUsageType.None,
        MetaPropertyName = DefaultUIdPropertyName)]
    public class ProcessSchemaExclusiveGateway : ProcessSchemaDecisionalGateway
    {
        #region Constants: Private

        /// <summary>
        /// Key shared by ApplyMetaDataValue and WriteMetaData; changing it stops metadata written
        /// under the old key from being read back.
        /// </summary>
        private const string DefaultUIdPropertyName = "BX1";
        private const string ExclusiveGatewayImageName = "exclusivegateway-img-main.png";

        #endregion

        #region Constructors: Public
        
        public ProcessSchemaExclusiveGateway() {
            Initialize();
        }

        public ProcessSchemaExclusiveGateway(ProcessSchemaExclusiveGateway source) : base(source) {
            // Copied before Initialize, which leaves DefaultUId untouched.
            DefaultUId = source.DefaultUId;
            Initialize();
        }

        public ProcessSchemaExclusiveGateway(ProcessSchema processSchema) : base(processSchema) {
            Initialize();
        }
        
        #endregion

        #region Methods: Private
        
        private void Initialize() {
            BpmnElementName = "EG";
            // Runs on every construction, including copies, so it overwrites any manager item id
            // set by the base constructor.
            ManagerItemUId = ProcessSchemaElementManager.ExclusiveGatewayUId;
        }
        
        #endregion

        #region Methods: Protected
        
        protected override void ApplyMetaDataValue(DataReader reader) {
            base.ApplyMetaDataValue(reader);
            if (reader.CurrentName == DefaultUIdPropertyName) {
                DefaultUId = reader.GetGuidValue();
            }
        }

        // Generating the right picture of the shapes.
        internal override void InitializeProperties() {
            base.InitializeProperties();
            // Unlike the event-based gateway, the image here does not depend on any property.
            ImageName = ExclusiveGatewayImageName;
        }
        #endregion

        #region Methods: Public
        
        public override void WriteMetaData(DataWriter writer) {
            base.WriteMetaData(writer);
            // Guid.Empty is passed as the default for DefaultUId.
            writer.WriteValue(DefaultUIdPropertyName, DefaultUId, Guid.Empty);
        }

        /// <inheritdoc />
        public override object Clone() => new ProcessSchemaExclusiveGateway(this);

        #endregion
    }

    #endregion
}
