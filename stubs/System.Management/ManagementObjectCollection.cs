// Stand-in for WMI's ManagementObjectCollection (see ManagementObjectSearcher.cs): only the count of what was found.
namespace System.Management
{
    public class ManagementObjectCollection
    {
        private int count;

        internal ManagementObjectCollection(int count)
        {
            this.count = count;
        }

        public int Count
        {
            get
            {
                return this.count;
            }
        }
    }
}
