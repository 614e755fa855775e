/*
 * Parameterless delegate that returns a Device instance.
 */
namespace Types
{
    public delegate Device dlg_ReturnDevice_ParamVoid();
}
