namespace Patcher
{
    using System;

    public struct GRFFileInfo
    {
        public byte[] filename;
        public int compsize;
        public int complen;
        public int realsize;
        public byte flags;
        /// <summary>
        /// Counts from the end of the header, like the table offset.
        /// </summary>
        public uint offset;
    }
}
