namespace Garrolor.MCI
{
    #region ObjectTypes Class
    /// <summary>
    /// A class that declares constants for all ObjectTypes in the Model Design.
    /// </summary>
    /// <remarks>
    /// This enumeration is generated from the model design.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Opc.Ua.ModelCompiler", "1.0.0.0")]
    public static partial class ObjectTypes
    {
        /// <summary>
        /// The identifier for the GenericStateType ObjectType.
        /// </summary>
        public const uint GenericStateType = 170;

        /// <summary>
        /// The identifier for the StateType ObjectType.
        /// </summary>
        public const uint StateType = 177;

        /// <summary>
        /// The identifier for the ApplicationType ObjectType.
        /// </summary>
        public const uint ApplicationType = 178;

        /// <summary>
        /// The identifier for the MciType ObjectType.
        /// </summary>
        public const uint MciType = 186;
    }
    #endregion
}
