/*
 * Delegate returning an object and giving back a type string through out.
 */
namespace Types
{
    public delegate object dlg_Object_Void_Collect_Preference(out string type);
}
