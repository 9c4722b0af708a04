/*
 * Wraps the server's contacts endpoints, each method making one request through REQ and returning
 * the deserialized result: popular organizations and contacts, a single organization by UID, and
 * the lists of contact and organization sources.
 */
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Threading.Tasks;
using Tesserae;

namespace Mosaik.API
{
    public static class Contacts
    {
        public static async Task<ReadOnlyArray<OrganizationData>> ListMostPopularOrganizations()
        {
            return await REQ
                .New("contacts", "list-top-orgs")
                .GetAsync<ReadOnlyArray<OrganizationData>>();
        }
        public static async Task<ReadOnlyArray<ContactData>> ListMostPopularContacts()
        {
            return await REQ
                .New("contacts", "list-top-contacts")
                .GetAsync<ReadOnlyArray<ContactData>>();
        }
        public static async Task<OrganizationData> GetOrganizationData(UID.UID128 orgUID)
        {
            return await REQ
                .New("contacts", "org", orgUID)
                .GetAsync<OrganizationData>();
        }
        public static async Task<ReadOnlyArray<string>> ListContactSources()
        {
            return await REQ
                .New("contacts", "list-contact-sources")
                .GetAsync<ReadOnlyArray<string>>();
        }
        public static async Task<ReadOnlyArray<string>> ListOrganizationSources()
        {
            return await REQ
                .New("contacts", "list-organization-sources")
                .GetAsync<ReadOnlyArray<string>>();
        }
        /// <summary>
        /// Sends the email as a parameter of a POST and returns the UID the server answers with.
        /// </summary>
        public static Task<UID.UID128> FromEmail(string email) => REQ
            .New("contacts", "from-email")
            .WithParameter("email", email)
            .PostAsync<UID.UID128>();
    }
}
