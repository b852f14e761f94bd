// Stand-in for WMI's ManagementObjectSearcher, which Mono does not implement; compiled in off Windows only.
// The patcher asks it for Win32_SoundDevice alone: it answers from the kernel's list of sound cards.
namespace System.Management
{
    using System.IO;
    using System.Text.RegularExpressions;

    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(string queryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            int count = 0;
            if (File.Exists("/proc/asound/cards"))
            {
                count = Regex.Matches(File.ReadAllText("/proc/asound/cards"), @"^\s*\d+\s+\[", RegexOptions.Multiline).Count;
            }
            return new ManagementObjectCollection(count);
        }
    }
}
