/*
 * Delegate taking one object and returning nothing.
 */
namespace Types
{
    public delegate void dlg_Void_Object_SetProperty(object input);
}
