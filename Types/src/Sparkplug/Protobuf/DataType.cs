/*
 * Declares the Sparkplug metric data type codes as an enum nested inside Payload.Types, matching
 * the protobuf schema's enum. Each member's number is the value written on the wire, and the
 * OriginalName attribute keeps the schema's own spelling for Google.Protobuf reflection and name
 * lookups. Members fall into basic scalar types, additional metric types and array types, numbered
 * 1 to 34 without gaps.
 */
namespace Sparkplug.Protobuf {
  public sealed partial class Payload {
  public static partial class Types {

  public enum DataType {
    /// <summary>
    /// Zero is also what C# gives any default-initialised DataType variable, so an unset value
    /// reads as Unknown.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("Unknown")] Unknown = 0,
    /// <summary>
    /// Basic Types
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("Int8")] Int8 = 1,
    [global::Google.Protobuf.Reflection.OriginalName("Int16")] Int16 = 2,
    [global::Google.Protobuf.Reflection.OriginalName("Int32")] Int32 = 3,
    [global::Google.Protobuf.Reflection.OriginalName("Int64")] Int64 = 4,
    /// <summary>
    /// The C# name and the schema name differ here in casing, Uint8 versus "UInt8". Code that looks
    /// members up by schema name must use the attribute text, not the C# identifier.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("UInt8")] Uint8 = 5,
    [global::Google.Protobuf.Reflection.OriginalName("UInt16")] Uint16 = 6,
    [global::Google.Protobuf.Reflection.OriginalName("UInt32")] Uint32 = 7,
    [global::Google.Protobuf.Reflection.OriginalName("UInt64")] Uint64 = 8,
    [global::Google.Protobuf.Reflection.OriginalName("Float")] Float = 9,
    [global::Google.Protobuf.Reflection.OriginalName("Double")] Double = 10,
    [global::Google.Protobuf.Reflection.OriginalName("Boolean")] Boolean = 11,
    [global::Google.Protobuf.Reflection.OriginalName("String")] String = 12,
    [global::Google.Protobuf.Reflection.OriginalName("DateTime")] DateTime = 13,
    [global::Google.Protobuf.Reflection.OriginalName("Text")] Text = 14,
    /// <summary>
    /// Additional Metric Types
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("UUID")] Uuid = 15,
    /// <summary>
    /// Structured types such as DataSet, Template and PropertySet carry nested values rather than a
    /// single scalar.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("DataSet")] DataSet = 16,
    [global::Google.Protobuf.Reflection.OriginalName("Bytes")] Bytes = 17,
    [global::Google.Protobuf.Reflection.OriginalName("File")] File = 18,
    [global::Google.Protobuf.Reflection.OriginalName("Template")] Template = 19,
    [global::Google.Protobuf.Reflection.OriginalName("PropertySet")] PropertySet = 20,
    [global::Google.Protobuf.Reflection.OriginalName("PropertySetList")] PropertySetList = 21,
    /// <summary>
    /// Array Types
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("Int8Array")] Int8Array = 22,
    /// <summary>
    /// The array codes run 22 to 34 in the same order as the scalar codes 1 to 13, so Int16Array
    /// minus Int16 equals 21.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("Int16Array")] Int16Array = 23,
    [global::Google.Protobuf.Reflection.OriginalName("Int32Array")] Int32Array = 24,
    [global::Google.Protobuf.Reflection.OriginalName("Int64Array")] Int64Array = 25,
    [global::Google.Protobuf.Reflection.OriginalName("UInt8Array")] Uint8Array = 26,
    [global::Google.Protobuf.Reflection.OriginalName("UInt16Array")] Uint16Array = 27,
    [global::Google.Protobuf.Reflection.OriginalName("UInt32Array")] Uint32Array = 28,
    [global::Google.Protobuf.Reflection.OriginalName("UInt64Array")] Uint64Array = 29,
    [global::Google.Protobuf.Reflection.OriginalName("FloatArray")] FloatArray = 30,
    [global::Google.Protobuf.Reflection.OriginalName("DoubleArray")] DoubleArray = 31,
    [global::Google.Protobuf.Reflection.OriginalName("BooleanArray")] BooleanArray = 32,
    [global::Google.Protobuf.Reflection.OriginalName("StringArray")] StringArray = 33,
    [global::Google.Protobuf.Reflection.OriginalName("DateTimeArray")] DateTimeArray = 34,
  }
  }
  }

}
