namespace Types
{
    public class propertySetter
    {
        private dlg_Void_Object_SetProperty callback = null;

        /// <summary>
        /// Sets the value to the callback function
        /// </summary>
        /// <param name="data"></param>
        public void set(object data)
        {
            // Without a registered callback the value is dropped.
            if (callback != null)
            {
                callback(data);
            }
        }

        /// <summary>
        /// Register callback method
        /// </summary>
        /// <param name="_c"></param>
        public void setCallback(dlg_Void_Object_SetProperty _c)
        {
            // Replaces any earlier callback.
            callback = _c;
        }
    }
}
