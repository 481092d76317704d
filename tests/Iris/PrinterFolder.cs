using System;
using System.IO;

namespace Tests.Iris
{
    /// <summary>
    /// A copy of the shipped configuration and data files in a folder of its own, made the working
    /// directory (the program reads its files from there) until disposed.
    /// </summary>
    sealed class PrinterFolder : IDisposable
    {
        readonly string previous = Environment.CurrentDirectory;
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "printer-" + Guid.NewGuid().ToString("N"));

        public PrinterFolder()
        {
            Directory.CreateDirectory(Path);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                string extension = System.IO.Path.GetExtension(file);
                if (extension == ".config" && !file.EndsWith(".dll.config") || extension == ".xml" && !System.IO.Path.GetFileName(file).StartsWith("xunit"))
                    File.Copy(file, System.IO.Path.Combine(Path, System.IO.Path.GetFileName(file)));
            }
            Environment.CurrentDirectory = Path;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(Path, true);
        }
    }
}
