using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using H5;
using static H5.Core.dom;
using static H5.Core.es5;
using Mosaik.Helpers;

namespace Mosaik.API
{
    /// <summary>
    /// Used for logging in using SAML and other operations.
    /// </summary>
    public static class SAML
    {
        /// <summary>
        /// Returns a string that represents the initial request. Currently sent to the auth service. It returns a 
        /// fully-formed destination and payload. This result becomes the body of the request to the auth service.
        /// </summary>
        /// <param name="providerName">The name of the provider</param>
        /// <param name="issuer">Unique identifier from our app</param>
        /// <param name="destination">This is the URL to (most of the time) the SAML login page (e.g. /loginpage. Gets encoded into base64.</param>
        /// <returns></returns>
        public static Task<string> CreateRequestAsync(string providerName, string issuer, string destination)
        {
            // The destination is Base64-encoded as UTF-8 because it is a URL placed inside a path
            // segment; raw slashes would break the route.
            return REQ.New("saml", "createrequest", providerName, issuer, System.Convert.ToBase64String(new UTF8Encoding().GetBytes(destination)))
                      .WithoutBearerToken()
                      .WithoutAutoLogin()
                      .GetAsync();
        }

        [ObjectLiteral]
        internal sealed class SamlIsEnabledResponse
        {
            public string Destination { get; set; }
            public string Payload { get; set; }
        }

        /// <summary>
        /// Checks to see if SAML is configured. This has to be very fast.
        /// </summary>
        public static async Task<(bool isEnabled, string destination, string payload)> IsEnabled()
        {
            var response = await REQ.New("saml", "is-enabled")
                                    .WithoutBearerToken()
                                    .WithoutAutoLogin()
                                    .GetAsync();

            // An empty or whitespace body means SAML is not configured, and no JSON parsing is
            // tried.
            if (string.IsNullOrWhiteSpace(response))
                return (false, null, null);

            // The response is parsed and cast with As, so its shape is not checked; missing fields
            // simply come back as null.
            var resp = JSON.parse(response).As<SamlIsEnabledResponse>();
            return (true, resp.Destination, resp.Payload);
        }

        /// <summary>
        /// Used only on first-time configuration. Can only be set once and cannot be changed afterwards (you
        /// need to login after initial configuration). After this point, this API will throw errors.
        /// 
        /// You can also separatetly upload a certificate.
        /// </summary>
        public static Task Configure(string providerId, string applicationId, string destination)
        {
            return REQ.New("saml", "configure")
                      .WithParameter("provider", providerId)
                      .WithParameter("application", applicationId)
                      .WithParameter("destination", destination)
                      .PostAsync();
        }

        [ObjectLiteral]
        public sealed class SamlConfiguration
        {
            public string Provider { get; set; }
            public string Application { get; set; }
            public string Endpoint { get; set; }
        }

        /// <summary>
        /// Returns the configuration.
        /// </summary>
        /// <returns></returns>
        public static Task<SamlConfiguration> GetConfiguration()
        {
            return REQ.New("saml", "config")
                      .WithObjectLiteralResponse()
                      .GetAsync<SamlConfiguration>();
        }

        /// <summary>
        /// Uploads the x509 Certificate.
        /// </summary>
        public static Task UploadCertificate(Blob certificate)
        {
            // The blob is sent as a form part named "file"; the server route expects that name.
            return REQ.New("saml", "certificate").WithBlob(certificate, "file").PutAsync();
        }

        /// <summary>
        /// Removes the certificate.
        /// </summary>
        public static Task RemoveCertificate()
        {
            return REQ.New("saml", "certificate").DeleteAsync();
        }
    }
}
