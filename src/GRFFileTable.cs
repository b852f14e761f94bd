namespace Patcher
{
    using System;

    public class GRFFileTable
    {
        /// <summary>
        /// Zero on success; 1 read failure, 2 not a GRF, 3 unsupported version.
        /// </summary>
        public int errcode;
        public string errtext;
        public uint offset;
        public GRFFileInfo[] fileinfo;
    }
}
