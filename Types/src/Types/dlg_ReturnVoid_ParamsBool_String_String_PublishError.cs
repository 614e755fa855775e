/*
 * Delegate receiving a state flag, a sender string and an error message string.
 */
namespace Types
{
    public delegate void dlg_ReturnVoid_ParamsBool_String_String_PublishError(bool state, string sender, string errormsg);
}
