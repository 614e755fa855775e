using System;
using System.Xml.Serialization;

using Opc.Ua;

    #pragma warning disable 1591, 0108

namespace Garrolor.MCI
{
    #region UnderlyingSystemDataType Enumeration
#if (!OPCUA_EXCLUDE_UnderlyingSystemDataType)
    public enum UnderlyingSystemDataType
    {
        Integer1 = 0,
        Integer2,
        Integer4,
        Real4,
        String
    }
#endif
    #endregion

    #region UnderlyingSystemTagType Enumeration
#if (!OPCUA_EXCLUDE_UnderlyingSystemTagType)
    public enum UnderlyingSystemTagType
    {
        Normal = 0,
        Analog,
        Digital,
        Enumerated
    }
#endif
        #endregion
}
