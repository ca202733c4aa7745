namespace BinaryDataManager.Util
{
    /// <summary>
    /// A part of a file: its bytes, the offset of the first byte and the offset after the last.
    /// </summary>
    public class Chunk
    {
        private byte[] chunkBuffer;
        private int offset;
        private int endByte;

        public Chunk(byte[] chunkBuffer, int offset, int endByte)
        {
            this.chunkBuffer = chunkBuffer;
            this.offset = offset;
            this.endByte = endByte;
        }

        public byte[] getChunkBuffer() => chunkBuffer;

        public int getOffset() => offset;

        public int getEndByte() => endByte;
    }
}
