/*
 * Delegate mapping a string to a bool; FakeFactory uses it as its wildcard test.
 */
namespace Types
{
    public delegate bool dlg_ReturnBool_ParamString(string S);
}
