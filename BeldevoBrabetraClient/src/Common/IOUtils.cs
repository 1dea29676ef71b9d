/*
 * Static helpers that copy data between files and streams, filter names read from a stream by
 * whether a file or directory exists, and walk directory trees to list files or add up their
 * sizes. The copy and existence-check methods close the stream or writer they were given once they
 * finish. CheckDirExists closes only its input, and the listing methods close nothing. The
 * listings skip hidden files but not hidden directories. Each subdirectory's full path is written
 * with a trailing backslash before its contents.
 */
using System;
using System.Text;
using System.IO;

namespace Beldevo.Brabetra.Client.Common
{
    public class IOUtils
    {
        /// <summary>
        /// The private constructor stops instances from being made, since every member is static.
        /// </summary>
        private IOUtils() { }

        public static void WriteFileToStream(string filePath, Stream stream)
        {
            // A missing file or null stream returns silently, and the stream is then left open.
            if (!File.Exists(filePath) || stream == null)
            {
                return;
            }

            // FileShare.Read lets other readers open the file while it is copied.
            using (FileStream sourceStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] buffer = new byte[1024];
                int sourceCount = 0;
                // Copies in 1 KB chunks until Read returns 0 at end of file.
                while ((sourceCount = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, sourceCount);
                }
                // Closes the caller's stream, so nothing more can be written to it afterwards.
                stream.Close();
            }
        }

        public static void WriteTxtFileToStream(string filePath, TextWriter writer)
        {
            WriteTxtFileToStream(filePath, writer, Encoding.UTF8);
        }

        public static void WriteTxtFileToStream(string filePath, TextWriter writer, Encoding enc)
        {
            if (!File.Exists(filePath) || writer == null)
            {
                return;
            }

            using (StreamReader reader = new StreamReader(filePath, enc))
            {
                string line = null;
                // ReadLine strips line endings and WriteLine adds the writer's own newline. Line
                // endings may therefore change, and a last line without a terminator gains one.
                while ((line = reader.ReadLine()) != null)
                {
                    writer.WriteLine(line);
                }
                writer.Close();
            }
        }

        public static void WriteDataFromStream(Stream stream, string destPath)
        {
            // FileMode.Create overwrites any existing file at destPath.
            using (FileStream output = new FileStream(destPath, FileMode.Create))
            {
                byte[] buffer = new byte[2048];
                int readCount = 0;
                while ((readCount = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, readCount);
                }
                stream.Close();
            }
        }

        /// <summary>
        /// The caller picks the mode, e.g. FileMode.Append adds to an existing file. This overload
        /// copies in 128 KB chunks.
        /// </summary>
        public static void WriteDataFromStream(Stream stream, string destPath, FileMode mode)
        {
            using (FileStream output = new FileStream(destPath, mode))
            {
                byte[] buffer = new byte[128 * 1024];
                int readCount = 0;
                while ((readCount = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, readCount);
                }
                stream.Close();
            }
        }

        public static void CheckFileExists(string dir, string postfix, Stream input, TextWriter writer)
        {
            // Each input line is one name, and only names whose file exists are echoed. Disposing
            // the reader also closes the input stream.
            using (StreamReader reader = new StreamReader(input))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    // The path is built by plain concatenation, so dir needs its own trailing
                    // separator. For example, "C:\a\" + "x" + ".pdf" gives "C:\a\x.pdf".
                    if (File.Exists(dir + line + postfix))
                    {
                        writer.WriteLine(line);
                    }
                }

                writer.Close();
            }
        }

        public static void CheckFileExistsEx(string dir, Stream input, TextWriter writer)
        {
            using (StreamReader reader = new StreamReader(input))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    if (File.Exists(dir + line))
                    {
                        writer.WriteLine(line);
                    }
                }

                writer.Close();
            }
        }

        public static void CheckInxFileExist(string dir, Stream input, TextWriter writer)
        {
            using (StreamReader reader = new StreamReader(input))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    // Each line may hold several comma-separated names, and each is checked on its
                    // own.
                    string[] components = line.Split(new char[] { ',' });
                    foreach (string component in components)
                    {
                        string fullPath = Path.Combine(dir, component);
                        if (File.Exists(fullPath))
                        {
                            // Only the file-name part is written, not the combined path.
                            writer.WriteLine(Path.GetFileName(fullPath));
                        }
                    }
                }

                writer.Close();
            }
        }
        

        public static void CheckDirExists(string baseDir, Stream input, TextWriter writer)
        {
            using (StreamReader reader = new StreamReader(input))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    // The separator is inserted here, so baseDir should not end with one. The
                    // writer is not closed.
                    if (Directory.Exists(baseDir + "\\" + line))
                    {
                        writer.WriteLine(line);
                    }
                }
               
            }            
        }

        public static void CopyFolder(string sourceFolder, string destFolder)
        {
            // Each recursive call creates the destination folder it needs.
            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }

            string[] files = Directory.GetFiles(sourceFolder);
            foreach(string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                // Without an overwrite flag, File.Copy throws if the destination file already
                // exists, and the copy stops part-way.
                File.Copy(file, dest);
            }

            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach(string folder in folders)
            {
                 string name = Path.GetFileName(folder);
                 string dest = Path.Combine(destFolder, name);
                 CopyFolder(folder, dest);
            }
        }

        public static void ListRecursive(DirectoryInfo dirInfo, TextWriter writer)
        {
            foreach(FileInfo fileInfo in dirInfo.GetFiles())
            {
                // Hidden files are skipped, but hidden directories are still listed and entered.
                if((fileInfo.Attributes & FileAttributes.Hidden) == 0)
                {
                    writer.WriteLine(fileInfo.FullName);
                }
            }

            foreach(DirectoryInfo subDir in dirInfo.GetDirectories())
            {
                writer.WriteLine(subDir.FullName + @"\");
                ListRecursive(subDir, writer);
            }
        }

        public static void ListFileInfo(DirectoryInfo dirInfo, TextWriter writer)
        {
            foreach (FileInfo fileInfo in dirInfo.GetFiles())
            {
                if ((fileInfo.Attributes & FileAttributes.Hidden) == 0)
                {
                    // Each line is the full path, "@", and the last-write time as formatted by
                    // DateTimeUtils.FormatTime.
                    writer.WriteLine(fileInfo.FullName + "@" + DateTimeUtils.FormatTime(fileInfo.LastWriteTime));
                }
            }

            foreach (DirectoryInfo subDir in dirInfo.GetDirectories())
            {
                writer.WriteLine(subDir.FullName + @"\");
                ListFileInfo(subDir, writer);
            }
        }

        /// <summary>
        /// Lists only the top level, with no recursion.
        /// </summary>
        public static void ListFile(DirectoryInfo dirInfo, TextWriter writer)
        {
            foreach (FileInfo fileInfo in dirInfo.GetFiles())
            {
                if ((fileInfo.Attributes & FileAttributes.Hidden) == 0)
                {
                    writer.WriteLine(fileInfo.FullName);
                }
            }            
        }

        public static void ListRecursiveExcept(DirectoryInfo dirInfo, TextWriter writer, string special)
        {
            foreach (FileInfo fileInfo in dirInfo.GetFiles())
            {
                if ((fileInfo.Attributes & FileAttributes.Hidden) == 0)
                {
                    writer.WriteLine(fileInfo.FullName);
                }
            }

            foreach (DirectoryInfo subDir in dirInfo.GetDirectories())
            {
                // Only top-level directories named special are excluded, compared
                // case-sensitively. Deeper levels go through ListRecursive, so a nested directory
                // of that name is still listed.
                if(!subDir.Name.Equals(special))
                {
                    writer.WriteLine(subDir.FullName + @"\");                
                    ListRecursive(subDir, writer);
                }
            }
        }
        /// <summary>
        /// Adds up the lengths of all files in the tree, hidden ones included, by recursing into
        /// every subdirectory.
        /// </summary>
        public static decimal DirSize(DirectoryInfo d) 
        {    
            decimal Size = 0;

            // Add file sizes.
            FileInfo[] fis = d.GetFiles();
            foreach (FileInfo fi in fis) 
            {      
                Size += fi.Length;    
            }
            // Add subdirectory sizes.
            DirectoryInfo[] dis = d.GetDirectories();
            foreach (DirectoryInfo di in dis) 
            {
                Size += DirSize(di);   
            }
            return(Size);  
        }

        /// <summary>
        /// Counts only the files directly in d.
        /// </summary>
        public static decimal SubFileSize(DirectoryInfo d)
        {
            decimal Size = 0;

            // Add file sizes.
            FileInfo[] fis = d.GetFiles();
            foreach (FileInfo fi in fis)
            {
                Size += fi.Length;
            }

            return (Size);
        }
         
    }
}
