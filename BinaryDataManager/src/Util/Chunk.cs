namespace BinaryDataManager.Util
{
    /// <summary>
    /// A part of a file: its bytes, the offset of the first byte and the offset after the last.
    /// </summary>
    public class Chunk
    {
        private byte[] chunkBuffer;
        private long offset;
        private long endByte;

        public Chunk(byte[] chunkBuffer, long offset, long endByte)
        {
            this.chunkBuffer = chunkBuffer;
            this.offset = offset;
            this.endByte = endByte;
        }

        public byte[] getChunkBuffer() => chunkBuffer;

        public long getOffset() => offset;

        public long getEndByte() => endByte;
    }
}
