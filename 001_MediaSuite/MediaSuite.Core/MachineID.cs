using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MediaSuite.Core
{
    /// <summary>
    /// A stable id of this computer, hexadecimal so it can go into a URL as it is.
    /// </summary>
    public static class MachineID
    {
        public static string CurrentMachineID
        {
            get
            {
                string source = Environment.MachineName;
                if (File.Exists("/etc/machine-id"))
                {
                    source += File.ReadAllText("/etc/machine-id").Trim();
                }
                byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(source));
                return Convert.ToHexString(hash, 0, 16);
            }
        }
    }
}
