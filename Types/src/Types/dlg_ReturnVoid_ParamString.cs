/*
 * Delegate taking a single string and returning nothing.
 */
namespace Types
{
    public delegate void dlg_ReturnVoid_ParamString(string s);
}
