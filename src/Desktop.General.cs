/*
 * Exposes desktop-side operations as thin request builders: account creation and OAuth start,
 * apps, language, plans, theme, search box and dashboard control, index maintenance, image and
 * code search, and email compose, send, draft and folder actions. Most methods build a single REQ
 * chain and return its task, and a few await the reply to post-process it. The static DesktopToken
 * caches the token after it is first fetched or set. IsDesktop decides whether URLs returned by
 * the compose-window calls are followed through the router. Enums are sent by their ToString
 * names.
 */
using H5;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UID;

namespace Mosaik.API
{
    public static partial class Desktop
    {
        /// <summary>
        /// Like the other account-setup calls here, this chains WithoutAutoLogin,
        /// WithoutBearerToken and WithoutProgressBar, identifies the caller only by the
        /// desktopToken parameter, and returns the reply body as a string.
        /// </summary>
        public static Task<string> StartGoogleOAuth(string desktopToken)
        {
            return REQ.New("desktop", "oauth-account", "google-url")
                .WithParameter("desktopToken", desktopToken)
                .WithoutAutoLogin().WithoutBearerToken().WithoutProgressBar()
                .PostAsync();
        }

        /// <summary>
        /// Same chain as StartGoogleOAuth; only the final path segment differs.
        /// </summary>
        public static Task<string> StartMicrosoftOAuth(string desktopToken)
        {
            return REQ.New("desktop", "oauth-account", "microsoft-url")
                .WithParameter("desktopToken", desktopToken)
                .WithoutAutoLogin().WithoutBearerToken().WithoutProgressBar()
                .PostAsync();
        }

        /// <summary>
        /// Awaits so that it can unwrap the JsonValue&lt;bool&gt; reply and return the bare bool
        /// instead of the wrapper.
        /// </summary>
        public static async Task<bool> CreateAccountAsync(CreateAccountRequest createAccountRequest, CancellationToken cancellationToken)
        {
            var response = await REQ.New("desktop", "create-account")
                .WithCancellationToken(cancellationToken)
                .WithoutAutoLogin().WithoutBearerToken().WithoutProgressBar()
                .WithBody(createAccountRequest)
                .PostAsync<JsonValue<bool>>();

            return response.Value;
        }

        /// <summary>
        /// Posts the confirmation body without auto-login, bearer token or progress bar, honors the
        /// cancellation token, and returns the reply as a string.
        /// </summary>
        public static Task<string> ConfirmAccountAsync(ConfirmAccountRequest confirmAccountRequest, CancellationToken cancellationToken)
        {
            return REQ.New("desktop", "confirm-account")
                .WithCancellationToken(cancellationToken)
                .WithoutAutoLogin().WithoutBearerToken().WithoutProgressBar()
                .WithBody(confirmAccountRequest)
                .PostAsync();
        }

        /// <summary>
        /// Sends the whole CreateAccountRequest as the body, not only an email field, and returns
        /// the reply body as a string.
        /// </summary>
        public static Task<string> GetUniversityNameFromEmail(CreateAccountRequest createAccountRequest)
        {
            return REQ.New("desktop", "is-university-account")
                .WithoutAutoLogin().WithoutBearerToken().WithoutProgressBar()
                .WithBody(createAccountRequest)
                .PostAsync();
        }

        public static Task<ScheduledTaskType[]> GetRecommendedApps()
        {
            return REQ.New("desktop", "apps", "recommended")
                .GetAsync<ScheduledTaskType[]>();
        }

        public static Task TrackAppConnected(ScheduledTaskType type)
        {
            return REQ.New("desktop", "apps", "track-connected")
                .WithParameter("type", type.ToString())
                .PostAsync();
        }

        /// <summary>
        /// Cached token. It stays null until SetDesktopToken or GetDesktopToken assigns it, and
        /// only this class can assign it.
        /// </summary>
        public static string DesktopToken { get; private set; }

        /// <summary>
        /// Overwrites the cache unconditionally, so a later GetDesktopToken returns this value
        /// without a request. Passing null makes the next GetDesktopToken fetch again.
        /// </summary>
        public static void SetDesktopToken(string desktopToken)
        {
            DesktopToken = desktopToken;
        }

        public async static Task<string> GetDesktopToken()
        {
            // Returns the cached value whenever it is non-null. A null reply from the server is
            // stored as null, so the next call fetches again.
            if (DesktopToken != null) return DesktopToken;

            DesktopToken = await REQ.New("desktop", "get-token").GetAsync<string>();

            return DesktopToken;
        }

        public static Task SetLanguage(LanguageDTO language)
        {
            return REQ.New("desktop", "config", "language")
                .WithBody(new LanguageRequest { Language = language })
                .PostAsync();
        }

        public static Task<LanguageDTO[]> GetLanguages()
        {
            return REQ.New("desktop", "languages")
                .GetAsync<LanguageDTO[]>();
        }

        public static Task<PricePlans> GetPricePlans(PriceType priceType)
        {
            return REQ.New("desktop", "list-prices")
                .WithParameter("priceType", priceType.ToString())
                .GetAsync<PricePlans>();
        }

        public static Task<PlanInformation> GetCurrentPlan()
        {
            return REQ.New("desktop", "get-current-plan").GetAsync<PlanInformation>();
        }

        public static Task SetTheme(PreferredTheme theme)
        {
            return REQ.New("desktop", "theme", "set")
                .WithParameter("theme", theme.ToString())
                .WithoutProgressBar()
                .PostAsync();
        }

        public static Task OpenDevTools()
        {
            return REQ.New("desktop", "open-dev-tools").PostAsync();
        }

        /// <summary>
        /// A null searchRequest still posts, with encodedSearch set to an empty string; otherwise
        /// the request is serialized through ToURIQuery.
        /// </summary>
        public static Task TriggerSearchAsync(SearchRequest searchRequest)
        {
            return REQ.New("desktop", "trigger-search")
                .WithParameter("encodedSearch", searchRequest == null ? "" : searchRequest.ToURIQuery())
                .PostAsync();
        }

        /// <summary>
        /// Calls WithoutAutoLogin and WithoutBearerToken but not WithoutProgressBar, unlike the
        /// account-setup calls.
        /// </summary>
        public static Task<UpdateInformation> IsUpdateAvailable()
        {
            return REQ.New("desktop", "update-available")
                .WithoutAutoLogin().WithoutBearerToken()
                .GetAsync<UpdateInformation>();
        }

        public static Task ClearManualUpdateFlag()
        {
            return REQ.New("desktop", "clear-manual-update-flag")
                .WithoutAutoLogin().WithoutBearerToken()
                .PostAsync();
        }

        public static Task UpdateNow()
        {
            return REQ.New("desktop", "update-now").PostAsync();
        }

        /// <summary>
        /// Sends desktopRefreshToken as the token parameter and deserializes the reply into
        /// ConnectWorkspaceResponse.
        /// </summary>
        public static Task<ConnectWorkspaceResponse> ConnectToWorkspace(string desktopRefreshToken)
        {
            return REQ.New("desktop", "workspace", "connect")
                            .WithParameter("token", desktopRefreshToken)
                            .PostAsync<ConnectWorkspaceResponse>();
        }

        /// <summary>
        /// Uses the clipboard/delete path with DELETE, a different route from DeleteClipboardItem
        /// among the clipboard members.
        /// </summary>
        public static Task DeleteClipboardEntry(UID128 uid)
        {
            return REQ.New("desktop", "clipboard", "delete")
                            .WithParameter("uid", uid.ToString())
                            .DeleteAsync();
        }

        /// <summary>
        /// Shares the desktop/config/language route and the LanguageRequest wrapper with
        /// SetLanguage; only the verb differs, DELETE instead of POST.
        /// </summary>
        public static Task DeleteLanguages(LanguageDTO language)
        {
            return REQ.New("desktop", "config", "language")
                            .WithBody(new LanguageRequest { Language = language })
                            .DeleteAsync();
        }

        public static Task<string> GetReferralUrl()
        {
            return REQ.New("desktop", "referral-url")
                .GetAsync();
        }

        public static Task CheckForUpdates()
        {
            return REQ.New("desktop", "check-for-updates")
                .PostAsync();
        }

        public static Task MinimizeSearchBoxAsync()
        {
            return REQ.New("desktop", "close-search-box").PostAsync();
        }

        /// <summary>
        /// The open call chains WithoutProgressBar, while MinimizeSearchBoxAsync does not.
        /// </summary>
        public static Task OpenSearchBoxAsync()
        {
            return REQ.New("desktop", "open-search-box")
                .WithoutProgressBar()
                .PostAsync();
        }

        public static Task OpenNodeAsync(UID128 uid)
        {
            return REQ.New("desktop", "open-node")
                .WithParameter("uid", uid).PostAsync();
        }

        /// <summary>
        /// Chains WithoutAutoLogin only and does not call WithoutBearerToken or WithoutProgressBar.
        /// </summary>
        public static Task TriggerCommandAsync(UID128 uid)
        {
            return REQ.New("desktop", "trigger-command")
                .WithoutAutoLogin()
                .WithParameter("uid", uid).PostAsync();
        }

        /// <summary>
        /// isPopupBox is sent as "True" or "False", and WithObjectLiteralResponse matches the
        /// ObjectLiteral marking on EmptyEntriesResponse below.
        /// </summary>
        public static Task<EmptyEntriesResponse> GetEmptyBoxEntries(bool isPopupBox)
        {
            return REQ.New("desktop", "empty-box-entries")
                .WithParameter("isPopupBox", isPopupBox.ToString())
                .WithObjectLiteralResponse()
                .GetAsync<EmptyEntriesResponse>();
        }

        /// <summary>
        /// after defaults to null and is handed to WithParameter unchanged.
        /// </summary>
        public static Task OpenDashboard(string after = null)
        {
            return REQ.New("desktop", "open-dashboard").WithParameter("after", after).PostAsync();
        }

        public static Task OpenFileSelector(FileSelectorType selectorFor)
        {
            return REQ.New("desktop", "open-file-selector")
                .WithParameter("selectorFor", selectorFor.ToString())
                .PostAsync();
        }

        public static Task OpenFolderSelector(FileSelectorType selectorFor)
        {
            return REQ.New("desktop", "open-folder-selector")
                .WithParameter("selectorFor", selectorFor.ToString())
                .PostAsync();
        }

        public static Task Logout()
        {
            return REQ.New("desktop", "logout").PostAsync();
        }

        public static Task MacOpenSecurityOnPrivacy()
        {
            return REQ.New("desktop", "macos-open-security-preferences").PostAsync();
        }

        public static Task SwitchToApp(UID128 uid)
        {
            return REQ.New("desktop", "switch-to-app")
                            .WithParameter("uid", uid.ToString())
                            .PostAsync();
        }

        public static Task<WebsiteChangelog> GetChangelog()
        {
            return REQ.New("desktop", "whats-new")
                        .WithoutAutoLogin()
                        .GetAsync<WebsiteChangelog>();
        }

        /// <summary>
        /// This and the next three search methods share one shape: they POST the text as the query
        /// parameter and deserialize an array of SimpleSearchResult.
        /// </summary>
        public static Task<SimpleSearchResult[]> SearchGiphy(string text)
        {
            return REQ.New("desktop", "search-giphy")
                .WithParameter("query", text)
                .PostAsync<SimpleSearchResult[]>();
        }

        public static Task<SimpleSearchResult[]> SearchUnsplash(string text)
        {
            return REQ.New("desktop", "search-unsplash")
                .WithParameter("query", text)
                .PostAsync<SimpleSearchResult[]>();
        }

        public static Task TrackUnsplash(string url)
        {
            return REQ.New("desktop", "track-unsplash")
                .WithParameter("url", url)
                .PostAsync();
        }

        public static Task<SimpleSearchResult[]> SearchIconfinder(string text)
        {
            return REQ.New("desktop", "search-iconfinder")
                .WithParameter("query", text)
                .PostAsync<SimpleSearchResult[]>();
        }
        public static Task<SimpleSearchResult[]> SearchGrepApp(string text)
        {
            return REQ.New("desktop", "search-grepapp")
                .WithParameter("query", text)
                .PostAsync<SimpleSearchResult[]>();
        }

        public static Task ShareLogsWithCuriosity()
        {
            return REQ.New("desktop", "share-logs").PostAsync();
        }

        public static Task ReindexEverything()
        {
            return REQ.New("desktop", "recreate-indexes").PostAsync();
        }

        /// <summary>
        /// Double quotes are trimmed from both ends of the reply before long.Parse, so "\"42\""
        /// becomes 42. Non-numeric or out-of-range text makes long.Parse throw.
        /// </summary>
        public static async Task<long> GetSearchIndexQueueSize()
        {
            return long.Parse((await REQ.New("desktop", "indexes-queue").GetAsync()).Trim(new[] { '\"' }));
        }

        /// <summary>
        /// Uses PUT, unlike the nearby maintenance calls, which use POST.
        /// </summary>
        public static Task BanFile(UID128 fileUID)
        {
            return REQ.New("desktop", "ban-file-from-extracting")
                .WithParameter("fileUID", fileUID)
                .PutAsync();
        }

        /// <summary>
        /// The troubleshooting actions below are parameterless POSTs under desktop/troubleshooting
        /// whose tasks carry no result.
        /// </summary>
        public static Task ReindexFailedFiles()
        {
            return REQ.New("desktop", "troubleshooting", "reindex-failed-files").PostAsync();
        }

        public static Task ReindexInstalledApps()
        {
            return REQ.New("desktop", "troubleshooting", "reindex-apps")
                .PostAsync();
        }

        public static Task RecreateFilters()
        {
            return REQ.New("desktop", "troubleshooting", "recreate-filters")
                .PostAsync();
        }

        public static Task RecreateCommands()
        {
            return REQ.New("desktop", "troubleshooting", "recreate-commands").PostAsync();
        }

        public static Task RecreateMissingThumbnails()
        {
            return REQ.New("desktop", "troubleshooting", "recreate-previews").PostAsync();
        }

        public static Task<System.Collections.Generic.Dictionary<string, string>> GetOutlookDesktopStores()
        {
            return REQ.New("desktop", "outlook-desktop-stores")
                .GetAsync<System.Collections.Generic.Dictionary<string, string>>();
        }

        /// <summary>
        /// As a static bool it defaults to false, so the compose-window methods navigate the router
        /// to the returned URL until this is set to true.
        /// </summary>
        public static bool IsDesktop { get; set; }

        /// <summary>
        /// Awaits the POST to get a URL back. When not running as desktop it navigates there with
        /// prepend false; otherwise the URL goes unused.
        /// </summary>
        public static async Task OpenReplyOrForwardEmail(EmailAction action, UID128 sourceEmail, string extraParameters = null)
        {
            var req = REQ.New("desktop", "emails", "open-compose-window-for-email")
                .WithParameter("sourceEmail", sourceEmail)
                .WithParameter("action", action.ToString());
            // Null and empty extraParameters are treated alike and not passed on.
            if (!string.IsNullOrEmpty(extraParameters))
            {
                req.WithParameter("extraParameters", extraParameters);
            }
            var url = await req.PostAsync();
            if (!IsDesktop)
            {
                Tesserae.Router.Navigate(url, prepend: false);
            }
        }

        /// <summary>
        /// toContact is sent only when it is not the null UID, so the compose window can open
        /// without a recipient; taskUID is always sent.
        /// </summary>
        public static async Task OpenNewEmailTo(UID128 toContact, UID128 taskUID)
        {
            try
            {
                var req = REQ.New("desktop", "emails", "open-compose-window");
                if (!UID128.IsNull(toContact))
                {
                    req.WithParameter("toContact", toContact.ToString());
                }
                req = req.WithParameter("taskUID", taskUID.ToString());

                var url = await req.PostAsync();

                if (!IsDesktop)
                {
                    Tesserae.Router.Navigate(url, prepend: false);
                }
            }
            catch (REQ.BadRequestException)
            {
                // A BadRequestException from the POST becomes an error toast with a translated
                // message and is not rethrown. Any other exception still propagates to the caller.
                Tesserae.UI.Toast().Error(TNT.T.t("Sorry, sending emails is not supported for this account"));
            }

        }

        /// <summary>
        /// Follows the same navigate-unless-desktop pattern as OpenReplyOrForwardEmail, keyed by
        /// draftUID.
        /// </summary>
        public static async Task OpenEmailDraft(UID128 draftUID)
        {
            var req = REQ.New("desktop", "emails", "open-compose-window-for-draft")
                .WithParameter("draftUID", draftUID.ToString());
            var url = await req.PostAsync();
            if (!IsDesktop)
            {
                Tesserae.Router.Navigate(url, prepend: false);
            }
        }

        /// <summary>
        /// fileEntry is sent under the parameter name attachment.
        /// </summary>
        public static async Task OpenForwardAttachment(UID128 fileEntry, UID128 taskUID)
        {
            var req = REQ.New("desktop", "emails", "open-forward-attachment")
                .WithParameter("attachment", fileEntry)
                .WithParameter("taskUID", taskUID);
            var url = await req.PostAsync();
            if (!IsDesktop)
            {
                Tesserae.Router.Navigate(url, prepend: false);
            }
        }


        /// <summary>
        /// The draft UID goes into the path as a segment rather than as a parameter, unlike most of
        /// the email calls.
        /// </summary>
        public static Task SendEmail(UID128 draftEmailUID)
        {
            return REQ.New("desktop", "emails", "send", draftEmailUID).PostAsync();
        }

        public static Task<DraftEmail> GetPreviousEmail(UID128 sourceEmailUID)
        {
            return REQ.New("desktop", "emails", "get-previous")
                .WithParameter("sourceEmail", sourceEmailUID)
                .PostAsync<DraftEmail>();
        }

        public static Task CloseEmailWindow()
        {
            return REQ.New("desktop", "emails", "close-window")
                .PostAsync();
        }
        public static Task ArchiveEmail(UID128 emailUID)
        {
            return REQ.New("desktop", "emails", "archive")
                .WithParameter("emailUID", emailUID.ToString())
                .PostAsync();
        }
        public static Task DeleteEmail(UID128 emailUID)
        {
            return REQ.New("desktop", "emails", "delete")
                .WithParameter("emailUID", emailUID.ToString())
                .PostAsync();
        }
        public static Task<MoveEmailTargets> PossibleMoveEmailTargets(UID128 emailUID)
        {
            return REQ.New("desktop", "emails", "move", "targets")
                .WithParameter("emailUID", emailUID.ToString())
                .GetAsync<MoveEmailTargets>();
        }

        public static Task MoveEmail(UID128 emailUID, UID128 toFolder)
        {
            return REQ.New("desktop", "emails", "move")
                .WithParameter("emailUID", emailUID.ToString())
                .WithParameter("to", toFolder.ToString())
                .PostAsync();
        }

        /// <summary>
        /// isAutoMarkAsRead is sent as "True" or "False" alongside the email UID.
        /// </summary>
        public static Task MarkReadEmail(UID128 emailUID, bool isAutoMarkAsRead)
        {
            return REQ.New("desktop", "emails", "mark-read").WithParameter("emailUID", emailUID.ToString())
                .WithParameter("isAutoMarkAsRead", isAutoMarkAsRead.ToString())
                .PostAsync();
        }

        public static Task MarkUnreadEmail(UID128 emailUID)
        {
            return REQ.New("desktop", "emails", "mark-unread").WithParameter("emailUID", emailUID.ToString()).PostAsync();
        }

        public static Task<DraftEmail> GetDraftEmail(UID128 draftUID)
        {
            return REQ.New("desktop", "emails", "draft", draftUID).GetAsync<DraftEmail>();
        }

        /// <summary>
        /// Posts the whole DraftEmail as the body and returns a UID128 deserialized from the reply.
        /// </summary>
        public static Task<UID128> SaveDraft(DraftEmail emailToSend)
        {
            return REQ.New("desktop", "emails", "save-draft")
                .WithBody(emailToSend)
                .PostAsync<UID128>();
        }

        /// <summary>
        /// skip and limit page through draft UIDs; for example, skip 20 with limit 10 asks for the
        /// third page of ten.
        /// </summary>
        public static Task<UID128[]> FetchDrafts(UID128 taskUID, int skip, int limit)
        {
            return REQ.New("desktop", "emails", "drafts")
                .WithParameter("taskUID", taskUID.ToString())
                .Skip(skip)
                .Limit(limit)
                .GetAsync<UID128[]>();
        }

        /// <summary>
        /// Deletes through the same draft/{uid} path that GetDraftEmail reads from, adding taskUID
        /// as a parameter.
        /// </summary>
        public static Task DeleteDraft(UID128 draftUID, UID128 taskUID)
        {
            return REQ.New("desktop", "emails", "draft", draftUID)
                .WithParameter("taskUID", taskUID.ToString())
                .DeleteAsync();
        }

        /// <summary>
        /// Commands and Filters are read-only Tesserae arrays of Node, filled from the
        /// empty-box-entries reply.
        /// </summary>
        [ObjectLiteral]
        public class EmptyEntriesResponse
        {
            public Tesserae.ReadOnlyArray<Node> Commands { get; set; }
            public Tesserae.ReadOnlyArray<Node> Filters { get; set; }
        }
    }
}
