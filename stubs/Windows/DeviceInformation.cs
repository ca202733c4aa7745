// Stand-in for the Windows Runtime's EasClientDeviceInformation: what this machine reports of
// itself (machine id, DMI vendor and product, operating system).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Windows.Security.ExchangeActiveSyncProvisioning
{
    public class EasClientDeviceInformation
    {
        public Guid Id { get; }
        public string SystemManufacturer { get; }
        public string SystemProductName { get; }
        public string OperatingSystem { get; }

        public EasClientDeviceInformation()
        {
            Guid id;
            Id = Guid.TryParse(readFirstLine("/etc/machine-id"), out id) ? id : Guid.Empty;
            SystemManufacturer = readFirstLine("/sys/class/dmi/id/sys_vendor") ?? Environment.MachineName;
            SystemProductName = readFirstLine("/sys/class/dmi/id/product_name") ?? RuntimeInformation.OSArchitecture.ToString();
            OperatingSystem = RuntimeInformation.OSDescription;
        }

        private static string readFirstLine(string path)
        {
            try
            {
                return File.ReadAllLines(path)[0].Trim();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
