// Stands in for the LicenseSpring licensing library (not served), with only the members that LicenseSpringAdapter
// calls. Its licence server always refuses: there is no current licence, and activation and trials are refused.
// Nothing here makes a key or a licence.
namespace LicenseSpring
{
    public interface ILicenseManager
    {
        void Initialize(Configuration configuration);
        ILicense CurrentLicense();
        bool IsOnline(bool throwExceptions);
        ILicense ActivateLicense(LicenseID licenseId);
        LicenseID GetTrialLicense(Customer customer);
    }

    public sealed class LicenseManager : ILicenseManager
    {
        private static readonly LicenseManager Instance = new LicenseManager();

        private Configuration _configuration;

        private LicenseManager()
        {
        }

        public static ILicenseManager GetInstance() => Instance;

        public void Initialize(Configuration configuration) => _configuration = configuration;

        /// <summary>
        /// No licence has ever been activated on this machine.
        /// </summary>
        public ILicense CurrentLicense() => null;

        public bool IsOnline(bool throwExceptions) => false;

        public ILicense ActivateLicense(LicenseID licenseId)
            => throw new LicenseSpringException($"The license server refused the key for {_configuration.ProductCode}.");

        public LicenseID GetTrialLicense(Customer customer)
            => throw new LicenseSpringException($"The license server refused a trial of {_configuration.ProductCode}.");
    }

    public interface ILicense
    {
        void LocalCheck();
        int DaysPassedSinceLastCheck();
        ILicense Check();
        int DaysRemaining();
        bool IsTrial();
        Customer Owner();
        string Status();
    }

    public sealed class LicenseID
    {
        public static LicenseID FromKey(string key) => new LicenseID();
    }

    public sealed class Customer
    {
        public Customer(string email)
        {
            Email = email;
        }

        public string FirstName { get; }
        public string LastName { get; }
        public string Email { get; }
    }
}
