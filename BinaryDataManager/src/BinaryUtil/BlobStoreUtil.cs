using BinaryDataManager.Misc;
using Windows.Storage;
using BinaryDataManager.Constants;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using Framework;

namespace BinaryDataManager.BinaryUtil
{
    /// <summary>
    /// File operations on the blob directory under the app's local folder; all async storage calls
    /// are blocked on with .Result.
    /// </summary>
    public class BlobStoreUtil
    {
        /// <summary>
        /// Starts as the local folder; the constructor or CreateBlobsDir switches it to the blob
        /// subfolder, and every path below is relative to whichever it currently is.
        /// </summary>
        private static StorageFolder storagefolder = ApplicationData.Current.LocalFolder;

        /*
         * constructor
         */

        public BlobStoreUtil()
        {
            // Sets the shared static to the blob subfolder of the local folder, as CreateBlobsDir
            // does; this throws if the subfolder does not exist.
            storagefolder = ApplicationData.Current.LocalFolder.GetFolderAsync(BinaryConstants.PARENT_DIRECTORY_NAME).AsTask().Result;
        }

        public static async Task<bool> RenameFile(string OldFilePath, string NewFilePath)
        {
            try
            {
                //Отримуємо старий файл
                StorageFile OldFile = StorageFile.GetFileFromPathAsync(OldFilePath).AsTask().Result;
                //Перейменовуємо файл використовуючи нову назву
                await OldFile.RenameAsync(NewFilePath.Substring(storagefolder.Path.Length).TrimStart('\\', '/'));
                return true;
            }
            catch (BinaryDataManager.Exception.BinaryDataException e)
            {
                BinaryLogger.getSharedInstance.logError("Failed to rename file: " + OldFilePath + " " + '\n'
                  + "Exception: " + e);
                return false;
            }
            catch (System.Exception e)
            {
                BinaryLogger.getSharedInstance.logError("Failed to rename file: " + OldFilePath + " " + '\n'
                  + "Exception: " + e);
                return false;
            }


        }
        /**
         * Deletes all binary files.
         * 
         * @return true, if successful
         */
        public static bool DeleteAllBinaryFiles()
        {
            // Deletes only files at the top level of the folder; subfolders and their contents
            // stay.
            string foldername = storagefolder.Path;

            //Видаляємо всі файли в папці
            if (System.IO.Directory.Exists(foldername))
            {
                string[] files = System.IO.Directory.GetFiles(foldername);

                foreach (string file in files)
                {
                    System.IO.File.Delete(file);
                }
                return true;
            }
            else
            {
                BinaryLogger.getSharedInstance.logError("Directory not found");
                return false;
            }


        }

        /**
         * Deletes the blob file.
         * 
         * @param base64filePath
         *            the base 64 file path
         * @return true, if successful
         */
        public static bool DeleteBlobFile(string base64filePath)
        {
            if (System.IO.Directory.Exists(base64filePath))
            {
                BinaryLogger.getSharedInstance.logError("File path has directory");

            }
            else if (System.IO.File.Exists(base64filePath))
            {
                System.IO.File.Delete(base64filePath);
                return true;
            }
            return false;
        }

        /**
         * Gets the base 64 from file.
         * 
         * @param filePath
         *            the file path
         * @return the base 64 from file
         */
        public static string GetBase64FromFile(string filePath)
        {

            // A missing file, or a directory, gives the empty string, which callers report as no
            // content.
            if (!System.IO.File.Exists(filePath))
            {
                BinaryLogger.getSharedInstance.logError("File Not found");
                return "";
            }

            byte[] bytes = System.IO.File.ReadAllBytes(filePath);
            return Convert.ToBase64String(bytes);
        }



        /**
         * Gets the base 64 from file.
         * 
         * @param filePaths
         *            the file paths
         * @return the base 64 from file
         */
        public static LuaTable GetBase64FromFiles(List<Object> filePaths)
        {
            LuaTable filesTable = new LuaTable();

            if (filePaths != null)
            {
                foreach (Object filePath in filePaths)
                {
                    // Each entry is converted with ToString(), so non-string items are used by
                    // their string form; a failing file aborts the whole table.
                    filesTable.Add(GetBase64FromFile(filePath.ToString()));
                }
            }

            return filesTable;
        }

        /**
         * Decode base 64 files.
         * 
         * @param filePaths
         *            the file paths
         * @return the table
         */
        public static LuaTable DecodeBase64Files(List<Object> filePaths)
        {
            LuaTable filesTable = new LuaTable();
            if (filePaths != null)
            {
                foreach (Object filePath in filePaths)
                {
                    filesTable.Add(DecodeBase64File(filePath.ToString()));
                }
            }
            return filesTable;
        }

        /**
         * Save base 64 file.
         * 
         * @param fileName
         *            the file name
         * @param base64
         *            the base 64
         * @return the file path string
         */
        public static string SaveBase64File(string fileName, string base64)
        {
            string filepath = null;
            System.IO.Stream fos = null;
            try
            {
                filepath = System.IO.Path.Combine(storagefolder.Path, fileName);
                // Decoded before the file is touched, so a payload that is no base64 leaves an
                // existing file as it was.
                byte[] decodedBytes = System.Convert.FromBase64String(base64);

                // ReplaceExisting truncates an existing file, so it holds only the new payload.
                StorageFile file = storagefolder.CreateFileAsync(fileName, Windows.Storage.CreationCollisionOption.ReplaceExisting).AsTask().Result;

                if (file == null)
                {
                    return null;
                }

                fos = file.OpenStreamForWriteAsync().Result;

                using (var writer = new System.IO.BinaryWriter(fos))
                {
                    writer.Write(decodedBytes);
                }
            }
            catch (System.Exception e)
            {
                // A failed save gives null, as a file that could not be made does.
                BinaryLogger.getSharedInstance.logError("File Not found" + e.Message);
                return null;
            }
            finally
            {
                fos?.Dispose();
            }
            return filepath.Replace(@"\\", @"\\\\\");
        }

        /**
         * Decode base 64 file.
         * 
         * @param base64FilePath
         *            the base 64 file path
         * @return the string
         */
        public static string DecodeBase64File(string base64FilePath)
        {
            string decodedFilePath = null;
            try
            {
                // The decoded copy sits next to the source with "_binary" appended, e.g. "a.b64"
                // becomes "a.b64_binary".
                decodedFilePath = base64FilePath + "_binary";
                // The source file's text is the base64 to decode.
                string base64 = System.IO.File.ReadAllText(base64FilePath);
                // Converted to a name relative to storagefolder for CreateFileAsync; the method
                // returns this relative form, not a full path.
                decodedFilePath = decodedFilePath.Substring(storagefolder.Path.Length).TrimStart('\\', '/');
                // Decoded before the copy is touched, so text that is no base64 leaves an earlier
                // copy as it was.
                byte[] decodedBytes = Convert.FromBase64String(base64);

                // ReplaceExisting truncates an earlier decoded copy.
                StorageFile dstFile = storagefolder.CreateFileAsync(decodedFilePath, Windows.Storage.CreationCollisionOption
                    .ReplaceExisting)
                    .AsTask().Result;

                using (var fos = dstFile.OpenStreamForWriteAsync().Result)
                {
                    fos.Write(decodedBytes, 0, decodedBytes.Length);

                }

            }
            catch (System.Exception e)
            {

                BinaryLogger.getSharedInstance.logError("Decode base 64 failed" + e.Message);
                // A source that cannot be read or decoded gives null, not the path of a copy.
                return null;
            }
            return decodedFilePath.Replace(@"\\", @"\\\");
        }



        /**
         * Create Blobs directory to save the blobs on the file system
         *
         * @return {@link boolean}
         */
        public static bool CreateBlobsDir()
        {
            try
            {
                // Creates or opens the blob subfolder and makes it the base for all other methods;
                // call this before any file operation.
                storagefolder = ApplicationData.Current.LocalFolder.CreateFolderAsync(BinaryConstants.PARENT_DIRECTORY_NAME, CreationCollisionOption.OpenIfExists).AsTask().Result;

            }
            catch (BinaryDataManager.Exception.BinaryDataException e)
            {
                BinaryLogger.getSharedInstance.logError("Failed to create folder: " + BinaryConstants.PARENT_DIRECTORY_NAME + " " + '\n' + "Exception: " + e);
            }

            // storagefolder still holds its previous value on failure, so this returns false only
            // if it was null already.
            if (storagefolder == null)
            {
                return false;
            }

            return true;
        }
    }
}
