/*
 * Builds and sends audit log requests: listing, exporting and time-faceting activity, reading or
 * switching which node types and audit types get logged, and reading or setting how long logs are
 * kept. List and Download build the same AuditActivityRequest from the same optional filters, so a
 * filter used for one page can be exported unchanged. Setters send their value as a query
 * parameter through PUT, while getters use GET.
 */
using H5;
using H5.Core;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Tesserae;
using UID;

namespace Mosaik.API
{
    public static class Audit
    {
        /// <summary>
        /// Every filter is optional; a null array becomes an empty array before sending, while null
        /// From and To are sent as null. Skip and limit page the results, e.g. skip 100 with limit
        /// 50 asks for the third page of fifty.
        /// </summary>
        public static Task<ReadOnlyArray<AuditActivity>> List(
            UID128[] userUIDs = null,
            UID128[] targetUIDs = null,
            AuditType[] types = null,
            DateTimeOffset? from = null,
            DateTimeOffset? to = null,
            int skip = 0,
            int limit = 50)
        {
            var req = REQ.New("audit", "list");

            var request = new AuditActivityRequest
            {
                UserUIDs = userUIDs ?? new UID128[0],
                TargetUIDs = targetUIDs ?? new UID128[0],
                Types = types ?? new AuditType[0],
                From = from,
                To = to
            };

            return req
                .WithBody(request)
                .Skip(skip)
                .Limit(limit)
                .PostAsync<ReadOnlyArray<AuditActivity>>();
        }

        
        public static Task Download(
            UID128[] userUIDs = null,
            UID128[] targetUIDs = null,
            AuditType[] types = null,
            DateTimeOffset? from = null,
            DateTimeOffset? to = null)
        {
            var req = REQ.New("audit", "download");

            var request = new AuditActivityRequest
            {
                UserUIDs = userUIDs ?? new UID128[0],
                TargetUIDs = targetUIDs ?? new UID128[0],
                Types = types ?? new AuditType[0],
                From = from,
                To = to
            };

            // The base URL is the current page address cut before the first '#', or the whole
            // address if it has none. The file name starts with the local time as year-month-day,
            // then T, then hours-minutes, with a hyphen in place of a colon.
            return req.WithBody(request)
                .WithParameter("baseURL",
                    dom.window.location.href.Split(new char[]{'#'}).First())
                .TryToDownloadFileViaPostAsync($"{DateTimeOffset.Now:yyyy-MM-ddTHH-mm} Audit Log.xlsx");
        }

        public static Task<TimeFacetResult> TimeFacet(TimeFacetRequest request)
        {
            var req = REQ.New("audit", "time-facet");

            return req.WithBody(request).PostAsync<TimeFacetResult>();
        }

        
        public static async Task<ReadOnlyArray<string>> GetAuditNodeTypes()
        {
            var req = REQ.New("audit", "nodetypes");

            return await req.GetAsync<ReadOnlyArray<string>>();
        }

        public static Task SetAuditNodeType(string nodeTypeName, bool isAuditLogged)
        {
            var req = REQ.New("audit", "nodetype", nodeTypeName)
                .WithParameter("isAuditLogged", isAuditLogged.ToString());

            return req.PutAsync();
        }

        
        public static async Task<Dictionary<AuditType, bool>> GetAuditTypes()
        {
            var req = REQ.New("audit", "types");

            return await req.GetAsync<Dictionary<AuditType, bool>>();
        }

        public static Task SetAuditType(AuditType type, bool isAuditLogged)
        {
            // The enum member name from ToString forms the final path segment, so renaming an
            // AuditType member changes the address that is called.
            var req = REQ.New("audit", "type", type.ToString())
                .WithParameter("isAuditLogged", isAuditLogged.ToString());

            return req.PutAsync();
        }

        public static Task SetRetentionPeriod(AuditLogRetention retentionPeriod)
        {
            return REQ.New("audit", "retentionperiod")
                .WithParameter("retentionPeriod", retentionPeriod.ToString())
                .PutAsync();
        }

        
        public static async Task<AuditLogRetentionResponse> GetRetentionPeriod()
        {
            var req = REQ.New("audit", "retentionperiod");

            return await req.GetAsync<AuditLogRetentionResponse>();
        }
    }
}
