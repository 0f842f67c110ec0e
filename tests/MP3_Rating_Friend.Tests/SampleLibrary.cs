using System;
using System.IO;

namespace MP3_Rating_Friend.Tests
{
    /// <summary>
    /// Copies of the sample library in stubs/winamp, each in a folder of its own.
    /// </summary>
    static class SampleLibrary
    {
        /// <summary>
        /// Copies the sample library into a new temporary folder and returns that folder.
        /// </summary>
        public static string copy()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "winamp")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            return folder;
        }
    }
}
