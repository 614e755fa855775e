using System;

namespace Garrolor.MCI
{
    #region Objects Class
    #if (!OPCUA_EXCLUDE_Objects)
    /// <summary>
    /// A class that declares constants for all Objects in the Model Design.
    /// </summary>
    /// <remarks>
    /// This enumeration is generated from the model design.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Opc.Ua.ModelCompiler", "1.0.0.0")]
    public static partial class Objects
    {
        /// <summary>
        /// The identifier for the ApplicationType_State Object.
        /// </summary>
        public const uint ApplicationType_State = 179;

        /// <summary>
        /// The identifier for the MciType_App Object.
        /// </summary>
        public const uint MciType_App = 187;

        /// <summary>
        /// The identifier for the MciType_App_State Object.
        /// </summary>
        public const uint MciType_App_State = 188;

        /// <summary>
        /// The identifier for the Machine1 Object.
        /// </summary>
        public const uint Machine1 = 196;

        /// <summary>
        /// The identifier for the Machine1_App Object.
        /// </summary>
        public const uint Machine1_App = 197;

        /// <summary>
        /// The identifier for the Machine1_App_State Object.
        /// </summary>
        public const uint Machine1_App_State = 198;

        /// <summary>
        /// The identifier for the ControllerDataType_Encoding_DefaultBinary Object.
        /// </summary>
        public const uint ControllerDataType_Encoding_DefaultBinary = 153;

        /// <summary>
        /// The identifier for the ControllerDataType_Encoding_DefaultXml Object.
        /// </summary>
        public const uint ControllerDataType_Encoding_DefaultXml = 161;

        /// <summary>
        /// The identifier for the ControllerDataType_Encoding_DefaultJson Object.
        /// </summary>
        public const uint ControllerDataType_Encoding_DefaultJson = 169;
    }
    #endif
    #endregion
}
