/*
 * Thin wrappers over the graph license route. Setting posts license data and resetting sends a
 * delete. Checking posts the data to a check sub-route and returns LicenseInfo, and
 * GetLicenseInformation reads the current information.
 */
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Threading.Tasks;

namespace Mosaik.API
{
    public static class License
    {
        public static Task SetLicense(LicenseData license) => REQ.New("graph", "license").WithBody(license).PostAsync();

        public static Task ResetLicense() => REQ.New("graph", "license").DeleteAsync();

        public static Task<LicenseInfo> CheckLicense(LicenseData license) => REQ.New("graph", "license", "check").WithBody(license).PostAsync<LicenseInfo>();

        public static Task<LicenseInfo> GetLicenseInformation() => REQ.New("graph", "license").GetAsync<LicenseInfo>();

        /// <summary>
        /// Marked as an object literal, so it is handled as a plain script object rather than a
        /// class instance.
        /// </summary>
        [H5.ObjectLiteral]
        private class SubscriptionRequest
        {
            public string Timestamp { get; set; }

            public string DeploymentUID { get; set; }

            public string Hash { get; set; }
        }
    }


}
