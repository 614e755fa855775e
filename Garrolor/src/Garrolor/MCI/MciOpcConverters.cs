/*
 * Maps integer data type codes to OPC UA built-in type ids, picks a scalar or one-dimensional
 * value rank for a code, and coerces a raw value to the CLR type that matches an OPC UA type id.
 * The uint id returned by GetOpcDataTypeFromSparkplug is the kind of value ConvertDataValue
 * switches on, while ValueRank is worked out separately from the same code. The class holds no
 * state, so the methods can be called in any order.
 */
using Newtonsoft.Json.Linq;
using Opc.Ua;
using System;

namespace Garrolor.MCI
{


    internal static class MciOpcConverters
    {

            /// <summary>
            /// Converts Sparkplug B datatypes to OPC UA data types.
            /// </summary>
            /// <param name="SparkplugDataType"></param>
            /// <returns></returns>
            public static uint GetOpcDataTypeFromSparkplug(int SparkplugDataType)
            {
                // Int8 and UInt8 map to the 16-bit types; the other integer types keep their size
                // and sign.
                switch (SparkplugDataType)
                {
                    // Unknown and any code not listed below both fall back to BaseDataType, so an
                    // unrecognised code never throws here.
                    case (int)MCIDataType.Unknown:
                        return DataTypes.BaseDataType;
                    case (int)MCIDataType.Int8:
                        return DataTypes.Int16;
                    case (int)MCIDataType.Int16:
                        return DataTypes.Int16;
                    case (int)MCIDataType.Int32:
                        return DataTypes.Int32;
                    case (int)MCIDataType.Int64:
                        return DataTypes.Int64;
                    case (int)MCIDataType.UInt8:
                        return DataTypes.UInt16;
                    case (int)MCIDataType.UInt16:
                        return DataTypes.UInt16;
                    case (int)MCIDataType.UInt32:
                        return DataTypes.UInt32;
                    case (int)MCIDataType.UInt64:
                        return DataTypes.UInt64;
                    case (int)MCIDataType.Float:
                        return DataTypes.Float;
                    case (int)MCIDataType.Double:
                        return DataTypes.Double;
                    case (int)MCIDataType.Boolean:
                        return DataTypes.Boolean;
                    case (int)MCIDataType.String:
                        return DataTypes.String;
                    case (int)MCIDataType.DateTime:
                        return DataTypes.DateTime;
                    case (int)MCIDataType.Text:
                        return DataTypes.String;
                    // Only the element type is returned for DoubleArray; whether the node is an
                    // array comes from ValueRank, and the Double branch of ConvertDataValue builds
                    // the array from JSON.
                    case (int)MCIDataType.DoubleArray:
                        return DataTypes.Double;
                    default:
                        return DataTypes.BaseDataType;
                }
            }

            /// <summary>
            /// Defines if the value is a scalar or an array. This is used po populate the PropertyState value rank field used 
            /// by OPC UA.
            /// </summary>
            /// <param name="SparkplugDataType"></param>
            /// <returns></returns>
            public static int ValueRank(int SparkplugDataType)
            {
                // Both bounds are exclusive, so only codes strictly between ArrayError and
                // UnknownArray count as arrays; the two bound members themselves, and every other
                // code, are scalar.
                if (SparkplugDataType > (int)MCIDataType.ArrayError && SparkplugDataType < (int)MCIDataType.UnknownArray)
                    return ValueRanks.OneDimension;
                else
                    return ValueRanks.Scalar;
            }

            /// <summary>
            /// Converts sparkplug B datatype to OPCUA datatypes when populating a PropertyState Value
            /// </summary>
            /// <param name="dataValue"></param>
            /// <param name="opcuaDataType"></param>
            /// <param name="arraySize"></param>
            /// <returns></returns>
            public static object ConvertDataValue(object dataValue, uint opcuaDataType, int arraySize)
            {
                // Convert.ChangeType throws InvalidCastException when the value cannot be
                // converted, and OverflowException when it is out of range (for example 70000 to
                // Int16). A null value comes back as null only for the Object and String targets;
                // every other target throws.
                switch (opcuaDataType)
                {
                    case DataTypes.BaseDataType:
                        // With TypeCode.Object, ChangeType returns the value unchanged, so
                        // BaseDataType values pass through as they are.
                        return System.Convert.ChangeType(dataValue, TypeCode.Object);
                    case DataTypes.Int16:
                        return System.Convert.ChangeType(dataValue, TypeCode.Int16);
                    case DataTypes.Int32:
                        return System.Convert.ChangeType(dataValue, TypeCode.Int32);
                    case DataTypes.Int64:
                        return System.Convert.ChangeType(dataValue, TypeCode.Int64);
                    case DataTypes.UInt16:
                        return System.Convert.ChangeType(dataValue, TypeCode.UInt16);
                    case DataTypes.UInt32:
                        return System.Convert.ChangeType(dataValue, TypeCode.UInt32);
                    case DataTypes.UInt64:
                        return System.Convert.ChangeType(dataValue, TypeCode.UInt64);
                    case DataTypes.Float:
                        return System.Convert.ChangeType(dataValue, TypeCode.Single);
                    case DataTypes.Double:
                        // The type name is read before any conversion, so a null value throws
                        // NullReferenceException here rather than in ChangeType.
                        string t = dataValue.GetType().Name;

                        // The check compares the simple type name, so it matches Newtonsoft's
                        // JArray and any other type that is also named JArray.
                        if (t == "JArray")
                        {
                            JArray array = (JArray)dataValue;

                            // An empty JSON array becomes an empty double[] instead of going on to
                            // ChangeType.
                            if (array.Count > 0)
                            {
                                JToken firstItem = array[0];

                                // The first element alone decides the shape: [[1,2],[3,4]] becomes
                                // a 2×2 double[,], and [1.5,2] becomes a double[2].
                                if (firstItem.GetType().Name == "JArray")
                                    return array.ToObject<double[,]>();
                                else
                                    return array.ToObject<double[]>();
                            }
                            else
                                return new double[0];
                        }

                        // Values that are not arrays go through ChangeType; for example, the int 3
                        // becomes 3.0, and the string "2.5" is parsed using the current culture.
                        return System.Convert.ChangeType(dataValue, TypeCode.Double);
                    case DataTypes.String:
                        return System.Convert.ChangeType(dataValue, TypeCode.String);
                    case DataTypes.DateTime:
                        return System.Convert.ChangeType(dataValue, TypeCode.DateTime);
                    case DataTypes.Boolean:
                        // Numbers convert as nonzero to true, and strings must read "True" or
                        // "False" in any case, or a FormatException follows.
                        return System.Convert.ChangeType(dataValue, TypeCode.Boolean);
                    // Type ids that have no case of their own, such as one with no matching branch
                    // above, come back unchanged, the same as BaseDataType.
                    default:
                        return System.Convert.ChangeType(dataValue, TypeCode.Object);
                }
            }
    }
}
