/*
 * An immutable snapshot of system and product details. The constructor copies each caller-supplied
 * argument into a getter-only property, and nothing is read from the environment here.
 */
using System;

namespace LANRAVAN.Infrastructure.Settings
{
    public class LoggingSystemInfo
    {
        public string VIPCode { get; }
        public OperatingSystem OSVersion { get; }
        public string Platform { get; }
        public string Product { get; }
        public string ProductVersion { get; }
        public bool Is64BitOperatingSystem { get; }
        public int ProcessorCount { get; }

        public LoggingSystemInfo(string vipCode, OperatingSystem osVersion, string platform, string product, string productVersion, bool is64BitOperatingSystem, int processorCount)
        {
            VIPCode = vipCode;
            OSVersion = osVersion;
            Platform = platform;
            Product = product;
            ProductVersion = productVersion;
            Is64BitOperatingSystem = is64BitOperatingSystem;
            ProcessorCount = processorCount;
        }
    }
}
