/*
 * Identifies a process parameter by its UId, optionally within a schema element, and builds the
 * dotted path to it. The UIds are kept as strings and parsed to Guid on each read. A subparameter
 * path and a macro can also be attached after construction.
 */
namespace DorraVex.Core.Process
{

    #region Using Directives

    using System;
    using DorraVex.Common;
    using System.Diagnostics;

    #endregion
    
    /// <summary>
    /// Путь к параметру процесса.
    /// </summary>
    [DebuggerDisplay("MapPath = {MapPath}")]
    public class ProcessParameterMapInfo
    {

        #region Fields: Private

        private readonly string _parameterUId;
        private readonly string _schemaElementUId;

        #endregion

        #region Constructors: Public

        /// <summary>
        /// The parameter UId must be non-empty. The text is not parsed here, so a non-Guid string
        /// throws only when ParameterUId is read.
        /// </summary>
        public ProcessParameterMapInfo(string parameterUId) 
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(parameterUId, "parameterUId");
            _parameterUId = parameterUId;
        }

        public ProcessParameterMapInfo(string schemaElementUId, string parameterUId) : this(parameterUId)
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(schemaElementUId, "schemaElementUId");
            _schemaElementUId = schemaElementUId;
        }

        /// <summary>
        /// The Guids are turned into strings with ToString, so MapPath holds their hyphenated form
        /// joined by a dot.
        /// </summary>
        public ProcessParameterMapInfo(Guid schemaElementUId, Guid parameterUId) :
            this(schemaElementUId.ToString(), parameterUId.ToString())
        {
        }

        #endregion

        #region Properties: Public

        /// <summary>
        /// UId параметра процесса.
        /// </summary>
        public Guid ParameterUId 
        {
            get 
            {
                return new Guid(_parameterUId);
            }
        }

        /// <summary>
        /// UId элемента схемы процесса.
        /// </summary>
        public Guid SchemaElementUId 
        {
            get 
            {
                // Returns Guid.Empty when the instance was built without a schema element.
                return _schemaElementUId.IsNotNullOrEmpty() ? new Guid(_schemaElementUId) : Guid.Empty;
            }
        }

        /// <summary>
        /// Путь к параметру процесса.
        /// </summary>
        public string MapPath 
        {
            get 
            {
                // With no schema element the path is just the parameter UId; otherwise it is
                // "elementUId.parameterUId".
                return _schemaElementUId.IsNullOrEmpty() ?
                    _parameterUId : string.Join('.'.
                            ToString(),_schemaElementUId, _parameterUId);
            }
        }

        /// <summary>
        /// Путь к свойству внутри параметра.
        /// </summary>
        public string SubParameterMetaPath 
        {
            get;
            set;
        }

        /// <summary>
        /// Макрос, который отображает параметр.
        /// </summary>
        public string ParameterMacros 
        {
            get;
            set;
        }
        
        #endregion

    }

}
