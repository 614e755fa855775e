namespace Types
{
    public class commandSetter
    {
        private dlg_Object_Object_callBackFunction callback = null;

        /// <summary>
        /// Sets the value to the callback function
        /// </summary>
        /// <param name="data"></param>
        public void set(object data)
        {
            // Without a registered callback the value is dropped; the callback's return value is
            // ignored.
            if (callback != null)
            {
                callback(data);
            }
        }

        /// <summary>
        /// Register callback method
        /// </summary>
        /// <param name="_c"></param>
        public void setCallback(dlg_Object_Object_callBackFunction _c)
        {
            callback = _c;
        }
    }
}
