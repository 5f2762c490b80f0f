/*
 * Reads and rewrites a shared parameter text file directly, without Revit. Reading keeps the
 * definition rows. Deleting rewrites the file without every line that contains a given GUID,
 * keeping the file's original encoding.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RalveZo.Revit.Parameters.Shared
{
    public class SharedParameterFileParser
    {
        public string FilePath { get; }

        public SharedParameterFileParser(string filePath)
        {
            FilePath = filePath;
        }

        public IList<string> ReadSharedParametersFromFile()
        {
            // Opened for reading only, so a read-only file can be read. The stream is closed when
            // the reader is disposed.
            var sharedParamsFileStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
            IList<string> parameterList = new List<string>();
            using (var sharedParamsReader = new StreamReader(sharedParamsFileStream))
            {
                while (!sharedParamsReader.EndOfStream)
                {
                    sharedParamsReader.Peek();
                    var line = sharedParamsReader.ReadLine();
                    // Keeps rows beginning with PARAM. The column header row starts with "*PARAM",
                    // so it is left out along with group and meta rows.
                    if (line != null && line.StartsWith("PARAM"))
                        parameterList.Add(line);
                }
            }

            return parameterList;
        }

        /// <summary>
        /// Drops any line containing the GUID text anywhere, not only PARAM rows. The whole file is
        /// read into memory before it is rewritten.
        /// </summary>
        public void DeleteSharedParameterFromFile(string guid)
        {
            var sharedParamsFileStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
            IList<string> parameterList = new List<string>();
            var enc = Encoding.Default;

            using (var sharedParamsReader = new StreamReader(sharedParamsFileStream))
            {
                // Peek makes the reader detect the encoding from the file's start before
                // CurrentEncoding is read, so the rewrite keeps that encoding.
                sharedParamsReader.Peek();
                enc = sharedParamsReader.CurrentEncoding;
                while (!sharedParamsReader.EndOfStream)
                {
                    var line = sharedParamsReader.ReadLine();
                    if (!line.Contains(guid)) parameterList.Add(line);
                }
            }

            // FileMode.Create truncates the file, so the kept lines fully replace the old
            // contents.
            using (var sharedParamsWriter = new StreamWriter(new FileStream(FilePath, FileMode.Create, FileAccess.Write), enc))
            {
                foreach (var line in parameterList)
                {
                    sharedParamsWriter.WriteLine(line);
                }
                sharedParamsWriter.Close();
            }
        }

        /// <summary>
        /// Each GUID reads and rewrites the whole file once, so n GUIDs mean n full passes.
        /// </summary>
        public void DeleteSharedParametersFromFile(IList<string> guids)
        {
            foreach (var guid in guids)
            {
                DeleteSharedParameterFromFile(guid);
            }
        }
    }
}
