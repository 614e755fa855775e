/*
 * Fixed data folder paths: a ProgramData base folder, its opc subfolder, and the NodeSet2 XML
 * folder within that.
 */
namespace MciConnector
{
    public static class MciFileAndDirectoryInfo
    {
        public const string DataFolder = @"C:\ProgramData\Garrolor\Metrology Communication Interface";
        public const string OpcDataFolder = DataFolder + @"\opc";
        public const string OpcNodeSet2DataFolder = OpcDataFolder + @"\NodeSet2XmlFiles";
    }
}
