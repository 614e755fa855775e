/*
 * FolderChecker tracks the files in one folder whose names end with configured endings. The
 * constructor tries to create the folder if it is missing. ReadPrograms rescans the folder and
 * reports whether the list of names changed. GetProgramTemplate turns the last stored list into a
 * template of string metrics, so ReadPrograms must run first or the template is empty.
 */
using Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Types
{
    public class FolderChecker
    {
        private String selectedFolder = "";
        private List<string> validFileEndings = new List<string>();
        private List<string> availablePrograms = new List<string>();

        public FolderChecker(String _selectedFolder, List<string> _fileEndings)
        {
            this.selectedFolder = _selectedFolder;
            this.validFileEndings = _fileEndings;

            // A failed creation is swallowed; ReadPrograms then returns false because the folder
            // still does not exist.
            if (!Directory.Exists(selectedFolder))
            {
                try
                {
                    Directory.CreateDirectory(selectedFolder);
                }
                catch
                {
                }
            }
        }

        public bool ReadPrograms()
        {
            if (!Directory.Exists(selectedFolder))
            {
                return false;
            }

            String[] files = Directory.GetFiles(selectedFolder);
            List<String> myPrograms = new List<String>();

            foreach (string file in files)
            {
                foreach (String endingToCheck in this.validFileEndings)
                {
                    // Math.Max handles endings longer than the path: for "a.x" and ".prg" the
                    // start index is 0, the whole path is compared and nothing matches.
                    string ending = file.Substring(Math.Max(0, file.Length - endingToCheck.Length));
                    if (ending.ToUpper().Equals(endingToCheck.ToUpper()))
                    {
                        // A file that matches more than one ending is added once for each match,
                        // and its extension is stripped.
                        myPrograms.Add(Path.GetFileNameWithoutExtension(file));
                    }
                }
            }

            // SequenceEqual is order-sensitive, so the same names returned in a different order by
            // GetFiles count as a change.
            if (!availablePrograms.SequenceEqual(myPrograms))
            {
                this.availablePrograms = myPrograms;
                return true;
            }
            return false;

        }

        public SparkplugTemplate GetProgramTemplate()
        {
            Types.SparkplugTemplate programs = new Types.SparkplugTemplate(new List<Types.SparkPlugMetricClass>());

            int count = 0;
            foreach (string program in this.availablePrograms)
            {
                count++;
                // count is incremented before use, so the first program is named "id1", the second
                // "id2", and so on.
                programs.metrics.Add(new Types.SparkPlugMetricClass("id" + count.ToString(), (int)Sparkplug.Protobuf.Payload.Types.DataType.String, program));
            }
            return programs;
        }
    }
}
