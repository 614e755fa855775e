namespace Core
{
    /// <summary>
    /// The system node and CMM systems uses a modular preferences system.
    /// </summary>
    public class EntryAttitudes
    {
        /// <summary>
        /// Constructor for a local preference entry that cannot be changed through the preferences editor. 
        /// </summary>
        /// <param name="_id">The unique identifier, for instance a path for a .ini file.</param>
        /// <param name="_group">A visualization group number.</param>
        /// <param name="_name">A display name for the preference.</param>
        /// <param name="_desc">A little description.</param>
        /// <param name="_visu">A visualization component type.</param>
        public EntryAttitudes(string _id, string _group, string _name, string _desc, object _visu = null)
        {
            this.id = _id;
            this.group = _group;
            this.name = _name;
            this.description = _desc;
            this.visualization = _visu;
        }

        public string id;
        public string group;
        public string name;
        public string description;
        public string type;
        public object value;
        public object visualization;

        /// <summary>
        /// The preference entry can be set through the editor being activated with a preference change signal.
        /// </summary>
        private Types.dlg_Bool_Object_OutString_Preference_Handler setCall = null;
        /// <summary>
        /// The preference entry can be gathered through the editor being activated with a preference fetch signal.
        /// </summary>
        private Types.dlg_Object_Void_Collect_Preference getCall = null;

        /// <summary>
        /// Helper to init the set routine to be linked to an individual logic for messy preferences who used custom names, options or values.
        /// </summary>
        /// <param name="_set">The linked callback</param>
        public void initSetCallback(Types.dlg_Bool_Object_OutString_Preference_Handler _set)
        {
            this.setCall = _set;
        }
        
        /// <summary>
        /// Helper to init the get routine to be linked to an individual logic for messy preferences who used custom names, options or values.
        /// </summary>
        /// <param name="_get">The linked callback</param>
        public void initGetCallback(Types.dlg_Object_Void_Collect_Preference _get)
        {
            this.getCall = _get;
        }

        /// <summary>
        /// Helper to set a changed value that was fetched from the editor input.
        /// </summary>
        /// <param name="_v">The new value.</param>
        /// <param name="error">The reason for failing to fetch.</param>
        public bool set(object _v, out string error)
        {
            error = "";

            if (this.setCall != null)
            {
                return this.setCall(_v, out error);
            }
            else
            {
                if (string.IsNullOrEmpty(error))
                {
                    this.value = _v;
                }
                return false;
            }
        }

        /// <summary>
        /// Helper to fetch a value from the editor ui.
        /// </summary>
        public void get()
        {
            if(this.getCall != null)
            {
                this.value = this.getCall(out this.type);
            }
        }
    }
}
