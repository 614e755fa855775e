/*
 * Resolves the folders the program uses: Initialize takes the executable folder and name from the
 * running assembly, joins the vendor and app folder names onto the machine-wide application-data
 * and public-documents roots, and puts the images folder beside the executable. The name fields
 * are public and writable, so changes made before Initialize alter every derived path, and later
 * changes do nothing until it runs again.
 */
using System;
using System.IO;
using System.Reflection;

namespace Utilities
{
    /// <summary>
    /// Static paths; every property stays null until Initialize runs.
    /// </summary>
    public static class FileAndPathHelper
    {
        public static String AppDirectoryName = "Metrology Communication Interface";
        public static string GarrolorDirectoryName = "ExampleVendor";
        public static string ImagesDirectoryName = "Images";

        public static string ProgramDataPath { get; set; }
        public static string PublicDocumentsPath { get; set; }
        public static string ExePath { get; set; }
        public static string ExeName { get; set; }
        public static string ImagesPath { get; set; }

        public static void Initialize()
        {
            // GetExecutingAssembly is the assembly holding this class, so both values describe
            // that file, which need not be the started program.
            ExePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            ExeName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);

            // Vendor folder then app folder, e.g. "ExampleVendor\Metrology Communication
            // Interface", appended to both shared roots below.
            String garrolorDir = Path.Combine(GarrolorDirectoryName, AppDirectoryName);

            // Program Data
            String programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            ProgramDataPath = Path.Combine(programData, garrolorDir);

            // Public Documents
            String publicDocuments = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            // Only paths are computed; no folder is created here.
            PublicDocumentsPath = Path.Combine(publicDocuments, garrolorDir);

            // Images
            ImagesPath = Path.Combine(ExePath, ImagesDirectoryName);
        }
    }
}
