/*
 * Parameterless delegate returning a bool.
 */
namespace Types
{
    public delegate bool dlg_ReturnBool_ParamVoid();
}
