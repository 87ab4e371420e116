// Stands in for the configuration types of the LicenseSpring licensing library (not served): only the members that
// LicenseSpringAdapter uses.
namespace LicenseSpring
{
    public enum DeviceIDAlgorithm
    {
        MACAddress
    }

    public sealed class ExtendedOptions
    {
        public string LicenseFilePath { get; set; }
        public string HardwareID { get; set; }
        public DeviceIDAlgorithm DeviceIdAlgorithm { get; set; }
        public bool CollectNetworkInfo { get; set; }
        public bool EnableLogging { get; set; }
    }

    public sealed class Configuration
    {
        public Configuration(string productId, string apiKey, string productCode, string appName, string appVersion,
            ExtendedOptions extendedOptions)
        {
            ProductCode = productCode;
        }

        public string ProductCode { get; }
    }
}
