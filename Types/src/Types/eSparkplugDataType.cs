/*
 * Sparkplug data type codes as plain ints, with the same numbers as the protobuf DataType. Callers
 * cast them to int, so (int)eSparkplugDataType.BOOLEAN gives 11, as FakeFactory does.
 */
using System;

namespace Types
{
    public enum eSparkplugDataType : int {
    UNKNOWN = 0,
    SBYTE = 1,    
    INT16 = 2,    
    INT32 = 3,    
    INT64 = 4,    
    BYTE = 5,    
    /// <summary>
    /// BYTE and UINT8 share the value 5, so ToString on 5 may yield either name.
    /// </summary>
    UINT8 = 5,
    UINT16 = 6,    
    UINT32 = 7,    
    UINT64 = 8,    
    FLOAT = 9,    
    DOUBLE = 10,    
    BOOLEAN = 11,    
    STRING = 12,    
    DATETIME = 13,    
    TEXT = 14,    
    // Additional Metric Types    
    DATASET = 16,    
    /// <summary>
    /// There are no members for 15, 17 or 21, so those ints cast in have no name.
    /// </summary>
    FILE = 18,    
    TEMPLATE = 19, 
    PROPERTY_SET = 20,  
    // Array Types    
    INT8_ARRAY = 22,    
    INT16_ARRAY = 23,    
    INT32_ARRAY = 24,    
    INT64_ARRAY = 25,    
    UINT8_ARRAY = 26,    
    UINT16_ARRAY = 27,    
    UINT32_ARRAY = 28,    
    UINT64_ARRAY = 29,    
    FLOAT_ARRAY = 30,    
    DOUBLE_ARRAY = 31,    
    BOOLEAN_ARRAY = 32,    
    STRING_ARRAY = 33,    
    DATETIME_ARRAY = 34,
}

}
