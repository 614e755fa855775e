namespace Garrolor.MCI
{
    #region Namespaces Class
    /// <summary>
    /// A class that declares constants for all namespaces referenced by the model design.
    /// </summary>
    /// <remarks>
    /// This enumeration is generated from the model design.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Opc.Ua.ModelCompiler", "1.0.0.0")]
    public static partial class Namespaces
    {
        /// <summary>
        /// The URI for the OpcUa namespace (.NET code namespace is 'Opc.Ua').
        /// </summary>
        public const string OpcUa = "http://opcfoundation.org/UA/";

        /// <summary>
        /// The URI for the OpcUaXsd namespace (.NET code namespace is 'Opc.Ua').
        /// </summary>
        public const string OpcUaXsd = "http://opcfoundation.org/UA/2008/02/Types.xsd";

        /// <summary>
        /// The URI for the Garrolor.MCI namespace (.NET code namespace is 'Garrolor.MCI').
        /// </summary>
        public const string MCI = "http://opcfoundation.org/Garrolor/MCI";
    }
    #endregion
}
