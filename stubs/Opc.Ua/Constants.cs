// Stand-in for the OPC UA .NET SDK (Opc.Ua): the constant tables that Garrolor names, with the
// numeric values of the OPC UA standard.
namespace Opc.Ua
{
    public static class DataTypes
    {
        public const uint Boolean = 1;
        public const uint SByte = 2;
        public const uint Byte = 3;
        public const uint Int16 = 4;
        public const uint UInt16 = 5;
        public const uint Int32 = 6;
        public const uint UInt32 = 7;
        public const uint Int64 = 8;
        public const uint UInt64 = 9;
        public const uint Float = 10;
        public const uint Double = 11;
        public const uint String = 12;
        public const uint DateTime = 13;
        public const uint BaseDataType = 24;
        public const uint Argument = 296;
    }

    public static class DataTypeIds
    {
        public static readonly NodeId Int32 = DataTypes.Int32;
        public static readonly NodeId UInt32 = DataTypes.UInt32;
        public static readonly NodeId Double = DataTypes.Double;
        public static readonly NodeId String = DataTypes.String;
        public static readonly NodeId BaseDataType = DataTypes.BaseDataType;
        public static readonly NodeId Argument = DataTypes.Argument;
    }

    public static class ObjectIds
    {
        public static readonly NodeId ObjectsFolder = 85;
    }

    public static class ObjectTypeIds
    {
        public static readonly NodeId BaseObjectType = 58;
        public static readonly NodeId FolderType = 61;
    }

    public static class ReferenceTypeIds
    {
        public static readonly NodeId Organizes = 35;
        public static readonly NodeId HasProperty = 46;
        public static readonly NodeId HasComponent = 47;
    }

    public static class VariableTypeIds
    {
        public static readonly NodeId PropertyType = 68;
    }

    public static class BrowseNames
    {
        public const string InputArguments = "InputArguments";
        public const string OutputArguments = "OutputArguments";
    }

    public static class AccessLevels
    {
        public const byte CurrentRead = 1;
        public const byte CurrentWrite = 2;
        public const byte CurrentReadOrWrite = 3;
    }

    public static class ValueRanks
    {
        public const int Scalar = -1;
        public const int OneDimension = 1;
    }
}
