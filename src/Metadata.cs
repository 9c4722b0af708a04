/*
 * Fetches company metadata and a fact of the day from external services, and builds company logo
 * addresses from a domain. In the desktop app it also posts fetched metadata to the server's
 * contacts endpoint.
 */
using Curiosity.Metadata.Models;
using H5;
using Mosaik.Helpers;
using System;
using System.Threading.Tasks;
using Tesserae;
using H5.Core;
using static H5.Core.dom;

namespace Mosaik.API
{
    public static class Metadata
    {
        public async static Task<Company> GetCompany(string domain, bool isDesktopApp)
        {
            var metadata = await REQ.FromURL("https://metadata.example/api/companies/info?domain=" + domain).GetAsync<Company>();
            if (isDesktopApp)
            {
                // Storing runs in the background, so the metadata is returned without waiting for
                // the post.
                StoreMetadata(domain, metadata).FireAndForget();
            }
            return metadata;
        }

        public static Task<string> CuriosityOfTheDay()
        {
            // Month and day come from the local clock, so the requested fact changes at local
            // midnight.
            return REQ.FromURL($"https://accounts.example/api/fact/of-the-day/{DateTime.Now.Month}/{DateTime.Now.Day}").GetAsync();
        }

        async static Task StoreMetadata(string domain, Company metadata)
        {
            await REQ.New("contacts", "update-company-metadata")
                .WithParameter("domain", domain)
                .WithBody(metadata)
                .PostAsync();
        }

        public static Image GetCompanyLogo(string domain) => Tesserae.UI.Image(GetCompanyLogoUrl(domain), REQ.New("users", "user", "no-photo").GetURL()).Contain();

        public static string GetCompanyLogoUrl(string domain) => "https://metadata.example/api/companies/logo?domain=" + domain;

        /// <summary>
        /// Parses a full address with the URL constructor and builds the logo address from its
        /// host; an address the constructor rejects is logged and replaced by a fixed fallback
        /// domain.
        /// </summary>
        public static string GetCompanyLogoUrlSafe(string url)
        {
            try
            {
                var _url = new URL(url);
                return GetCompanyLogoUrl(_url.host);
            }
            catch
            {
                console.log("Invalid url:" + url);
                return GetCompanyLogoUrl("example.com");
            }
        }
    }
}
