// Stands in for the exception types of the LicenseSpring licensing library (not served) that LicenseSpringAdapter
// catches. The refusing stand-in throws only LicenseSpringException itself.
using System;

namespace LicenseSpring
{
    public class LicenseSpringException : Exception
    {
        public LicenseSpringException(string message = null) : base(message)
        {
        }
    }

    public sealed class TrialLicenseExpiredException : LicenseSpringException
    {
    }

    public sealed class LicenseStateException : LicenseSpringException
    {
    }

    public sealed class NetworkException : LicenseSpringException
    {
    }

    public sealed class APINotFoundException : LicenseSpringException
    {
    }

    public sealed class UnknownLicenseSpringException : LicenseSpringException
    {
    }

    public sealed class LicenseServerException : LicenseSpringException
    {
    }
}
