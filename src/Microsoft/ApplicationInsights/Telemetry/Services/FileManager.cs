namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// FileManager that reads, writes and deletes files in a specified directory.
    /// </summary>
    internal class FileManager : IFileManager
    {
        private const string FileExtension = ".sa";
        private const string FileNameFormat = "N";
        private readonly string cacheDir;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileManager" /> class.
        /// </summary>
        /// <param name="cacheDir">Cache directory path where the files are interacted with</param>
        public FileManager(string cacheDir)
        {
            this.cacheDir = cacheDir;

            // Create cache directory if it does not exist.
            if (!Directory.Exists(this.cacheDir))
            {
                // CreateDirectory does nothing if the folder already exists, so a race with
                // another process creating it is harmless.
                Directory.CreateDirectory(this.cacheDir);
            }
        }

        /// <summary>
        /// Gets the full path to cache folder.
        /// </summary>
        /// <param name="folderName">cache folder name</param>
        /// <returns>Cache directory path</returns>
        public static string GetCacheDirectoryPath(string folderName)
        {
            // The folder name is built from the application id and the user name, so it is
            // sanitized before it is used as a path segment.
            return Path.Combine(Path.GetTempPath(), StringExtensions.SanitizePathString(folderName));
        }

        /// <summary>
        /// Get the unique file name.
        /// </summary>
        /// <returns>Unique file name</returns>
        public string GetUniqueFileName()
        {
            // The "N" format gives 32 hex digits with no hyphens, for example a 32-character name
            // followed by ".sa".
            return Guid.NewGuid().ToString(FileNameFormat, CultureInfo.InvariantCulture) + FileExtension;
        }

        /// <summary>
        /// Get list of file names, ordered by the creation date
        /// </summary>
        /// <returns>list of file names</returns>
        public string[] GetFileNames()
        {
            if (Directory.Exists(this.cacheDir))
            {
                // Files are returned oldest first, so cached batches upload in the order they were
                // created.
                return Directory.GetFiles(this.cacheDir).OrderBy(file => Directory.GetCreationTime(file)).Select(file => Path.GetFileName(file)).ToArray();
            }

            return new string[0];
        }

        /// <summary>
        /// Get the count of files present in cache directory.
        /// </summary>
        public int FileCount 
        { 
            get
            {
                int count = 0;
                // An IO failure while counting is reported as zero files, not as an error.
                try
                {
                    count = Directory.GetFiles(this.cacheDir).Length;
                }
                catch (IOException)
                {
                }

                return count;
            }
        }

        /// <summary>
        /// Write string to the file with given name.
        /// </summary>
        /// <param name="name">file name</param>
        /// <param name="data">string to be written</param>
        public void WriteFile(string name, string data)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // A null payload is skipped silently, but a null name is an error.
            if (data == null)
            {
                return; // do nothing
            }

            File.WriteAllText(Path.Combine(this.cacheDir, name), data);
        }

        /// <summary>
        /// Read entire file with given name as a string.
        /// </summary>
        /// <param name="name">file name</param>
        /// <returns>file content</returns>
        public string ReadFile(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            return File.ReadAllText(Path.Combine(this.cacheDir, name));
        }

        /// <summary>
        /// Delete a file with the given name.
        /// </summary>
        /// <param name="name">file name</param>
        public void DeleteFile(string name)
        {
            if (name == null)
            {
                // Unlike read and write, a null name is ignored here rather than rejected.
                return; // deleting a null file is a no-op.
            }

            File.Delete(Path.Combine(this.cacheDir, name));
        }
    }
}
