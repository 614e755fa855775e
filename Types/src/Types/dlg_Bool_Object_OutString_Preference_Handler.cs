/*
 * Delegate taking a preference value and returning a bool plus an out message string.
 */
namespace Types
{
    public delegate bool dlg_Bool_Object_OutString_Preference_Handler(object preferenceValue, out string message);
}
