using System;
using System.IO;
using System.Threading.Tasks;

namespace BinaryDataManager.Util
{
    /// <summary>
    /// Writes parts of one file at their offsets.
    /// </summary>
    public class FileHandler
    {
        private String filePath;
        private Chunk chunk;

        public FileHandler(String filePath)
        {
            this.filePath = filePath;
        }

        public void SetDataToBeWritten(Chunk chunk)
        {
            this.chunk = chunk;
        }

        /// <summary>
        /// Writes the chunk's bytes at its offset, creating the file and its folder when missing.
        /// </summary>
        public async Task WriteToTheFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            using (FileStream stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
            {
                stream.Seek(chunk.getOffset(), SeekOrigin.Begin);
                await stream.WriteAsync(chunk.getChunkBuffer(), 0, chunk.getChunkBuffer().Length);
            }
        }

        /// <summary>
        /// 0 when the path is empty or there is no such file.
        /// </summary>
        public long getFileSize()
        {
            if (String.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return 0;
            }
            return new FileInfo(filePath).Length;
        }

        public void DeleteFile()
        {
            if (!String.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
    }
}
