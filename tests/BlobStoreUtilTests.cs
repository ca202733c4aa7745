/*
 * Exercises BlobStoreUtil's static file helpers inside a LocalFolder, whose binaries subfolder
 * they create and write into. Files are saved from base64, read back as base64 one at a time or as
 * a list, decoded from base64 text files into _binary copies, renamed and deleted. Bad base64 must
 * give null without touching what is already on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BinaryDataManager.BinaryUtil;
using Framework;
using Xunit;

namespace Tests
{
    public class BlobStoreUtilTests
    {
        [Fact]
        public void FileHelpersSaveReadDecodeRenameAndDelete()
        {
            using (LocalFolder local = new LocalFolder())
            {
                string blobs = Path.Combine(local.Path, "binaries");
                Assert.True(BlobStoreUtil.CreateBlobsDir());
                Assert.True(Directory.Exists(blobs));

                byte[] bytes = { 9, 8, 7, 6, 5 };
                // An 8-byte file is saved first and then overwritten by the 5-byte save, so the
                // read-back shows the file is replaced and not left longer.
                BlobStoreUtil.SaveBase64File("photo.jpg", Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
                string saved = BlobStoreUtil.SaveBase64File("photo.jpg", Convert.ToBase64String(bytes));
                Assert.Equal(Path.Combine(blobs, "photo.jpg"), saved);
                Assert.Equal(bytes, File.ReadAllBytes(saved));
                // A payload that is no base64 gives null and leaves the saved file alone.
                Assert.Null(BlobStoreUtil.SaveBase64File("photo.jpg", "not base64!"));
                Assert.Equal(bytes, File.ReadAllBytes(saved));
                // An instance keeps the blob folder.
                new BlobStoreUtil();
                Assert.Equal(saved, BlobStoreUtil.SaveBase64File("photo.jpg", Convert.ToBase64String(bytes)));
                Assert.Equal(Convert.ToBase64String(bytes), BlobStoreUtil.GetBase64FromFile(saved));
                // Passing the same path twice gives two entries, each with the file's base64.
                LuaTable base64s = BlobStoreUtil.GetBase64FromFiles(new List<object> { saved, saved });
                Assert.Equal(2, base64s.getLength());
                Assert.Equal(Convert.ToBase64String(bytes), base64s[1]);

                File.WriteAllText(Path.Combine(blobs, "hello.b64"), "aGVsbG8=");
                File.WriteAllText(Path.Combine(blobs, "photo.b64"), Convert.ToBase64String(bytes));
                LuaTable decoded = BlobStoreUtil.DecodeBase64Files(new List<object> { Path.Combine(blobs, "hello.b64"), Path.Combine(blobs, "photo.b64") });
                // The returned entry is the file name with _binary added, not a full path; the
                // decoded file lands beside its source.
                Assert.Equal("hello.b64_binary", decoded[0]);
                Assert.Equal("hello", File.ReadAllText(Path.Combine(blobs, "hello.b64_binary")));
                Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(blobs, "photo.b64_binary")));
                // Text that is no base64 gives no path and leaves the earlier copy alone.
                File.WriteAllText(Path.Combine(blobs, "hello.b64"), "not base64!");
                Assert.Null(BlobStoreUtil.DecodeBase64Files(new List<object> { Path.Combine(blobs, "hello.b64") })[0]);
                Assert.Equal("hello", File.ReadAllText(Path.Combine(blobs, "hello.b64_binary")));

                // RenameFile returns a task, which is awaited here through Result; the old path is
                // gone afterwards.
                Assert.True(BlobStoreUtil.RenameFile(saved, Path.Combine(blobs, "renamed.jpg")).Result);
                Assert.False(File.Exists(saved));
                Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(blobs, "renamed.jpg")));

                Assert.True(BlobStoreUtil.DeleteBlobFile(Path.Combine(blobs, "renamed.jpg")));
                Assert.False(File.Exists(Path.Combine(blobs, "renamed.jpg")));
                // Deleting a missing file or a folder path returns false rather than throwing.
                Assert.False(BlobStoreUtil.DeleteBlobFile(Path.Combine(blobs, "gone.bin")));
                Assert.False(BlobStoreUtil.DeleteBlobFile(blobs));
                // DeleteAllBinaryFiles leaves no files in the binaries folder, and the folder
                // itself stays, since GetFiles still reads it.
                Assert.True(BlobStoreUtil.DeleteAllBinaryFiles());
                Assert.Empty(Directory.GetFiles(blobs));
            }
        }
    }
}
