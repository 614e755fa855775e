/*
 * Delegate mapping one input object to one result object.
 */
namespace Types
{
    public delegate object dlg_Object_Object_callBackFunction(object input);
}
