/*
 * These tests cover the content clients: chat, comments, notes, calendar, contacts and company
 * logos. Each runs against canned stub replies given as route and reply pairs. Most tests compare
 * the recorded request lines, meaning the method plus the /api/ path and query in order, along
 * with the JSON bodies. This pins down how arguments map to query parameters, path segments and
 * body fields.
 */
using Mosaik.Schema;
using Mosaik.Shared;
using static H5.Core.dom;

namespace Mosaik.API.Tests
{
    [Collection("server")]
    public class ContentTests
    {
        private readonly ServerFixture _fixture;

        public ContentTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _fixture.Use();
        }

        [Fact]
        public async Task Chat_prompts_messages_and_message_context()
        {
            var node = UID128.New(); var chat = UID128.New(); var msg = UID128.New();
            // A UID reply is not a string, so the stub serializes it to JSON, and the UID
            // converter writes it as a quoted string.
            _fixture.Use(("POST chatai/new-node-chat-with-prompt", new { }), ("POST chatai/post-message", msg), ($"GET chatmessages/message-context/{msg}", new { }));

            Assert.NotNull(await ChatAI.RunPromptOnNodes(null, new[] { node }, "sum up", "N"));
            Assert.Equal(msg, await ChatAI.PostMessage(chat, "hi", true));
            Assert.NotNull(await ChatMessages.GetMessageContext(msg, 2));

            // The bool argument appears as simple=True, which is how .NET formats true. numNext is
            // expected at 5 even though only numPrevious was passed.
            Assert.Equal(new[] { "POST /api/chatai/new-node-chat-with-prompt?chatName=N", $"POST /api/chatai/post-message?chatUID={chat}&simple=True",
                $"GET /api/chatmessages/message-context/{msg}?numPrevious=2&numNext=5" }, _fixture.Sent);
            Assert.Equal($"{{\"Prompt\":\"sum up\",\"UIDs\":[\"{node}\"]}}", _fixture.Received[0].Body);
            // A chat message body is sent as raw text, not as a JSON string.
            Assert.Equal("hi", _fixture.Received[1].Body);
        }

        [Fact]
        public async Task Comments_are_created_and_deleted()
        {
            var node = UID128.New(); var comment = UID128.New();
            _fixture.Use(("POST comments/new", comment));

            Assert.Equal(comment, await Comments.CreateCommentFor(node, "nice", (CommentType)1));
            await Comments.DeleteComment(node, "c1");

            // DeleteComment gets no reply, so the stub answers 200 with an empty body.
            Assert.Equal(new[] { "POST /api/comments/new", $"DELETE /api/comments/{node}/c1?limit=0" }, _fixture.Sent);
            Assert.Equal($"{{\"For\":\"{node}\",\"TextContent\":\"nice\",\"CommentType\":1}}", _fixture.Received[0].Body);
        }

        [Fact]
        public async Task Comment_checks_go_out_in_one_post_and_missing_uids_get_no_callback()
        {
            var a = UID128.New(); var b = UID128.New();
            var results = new List<string>();
            // Only a has an answer, and b is left out of the reply.
            _fixture.Use(("POST comments/many", new Dictionary<string, bool> { [a] = true }));

            Comments.AreThereCommentsFor(a, r => { lock (results) results.Add("a1" + r); });
            Comments.AreThereCommentsFor(a, r => { lock (results) results.Add("a2" + r); });
            Comments.AreThereCommentsFor(b, r => { lock (results) results.Add("b" + r); });
            // Waits for a's two callbacks, then 200 ms more, so that a late callback for b would
            // show up in the list.
            await ServerFixture.Eventually(() => results.Count >= 2);
            await Task.Delay(200);

            // The list is sorted because the order of the two callbacks for a is not checked.
            Assert.Equal(new[] { "a1True", "a2True" }, results.OrderBy(x => x));
            var post = Assert.Single(_fixture.Received);
            Assert.Equal("/api/comments/many", post.PathAndQuery);
            // The duplicate request for a adds nothing, so one post lists a and b in call order.
            Assert.Equal($"[\"{a}\",\"{b}\"]", post.Body);
        }

        [Fact]
        public async Task A_failed_comment_check_does_not_stop_later_batches()
        {
            var a = UID128.New(); var b = UID128.New();
            // A key with a leading number sets the status. Here it is 500 with an empty text body,
            // so the first batch fails.
            _fixture.Use(("500 POST comments/many", ""));

            Comments.AreThereCommentsFor(a, _ => { });
            await ServerFixture.Eventually(() => _fixture.Received.Count == 1);
            Comments.AreThereCommentsFor(b, _ => { });
            await ServerFixture.Eventually(() => _fixture.Received.Count == 2);

            // The second batch holds only b and still goes out after the failed one.
            Assert.Equal($"[\"{b}\"]", _fixture.Received[1].Body);
        }

        [Fact]
        public async Task Comment_authors_are_joined_and_edit_rights_follow_author_or_admin()
        {
            var node = UID128.New(); var me = UID128.New(); var other = UID128.New();
            // CurrentUser is static state shared with other tests, so it is saved here and
            // restored in finally.
            var (oldUid, oldAdmin) = (CurrentUser.UID, CurrentUser.IsAdmin);
            var feed = new
            {
                Authors = new[] { new { UID = me, FullName = "Me" } },
                Comments = new[] { new { UID = UID128.New(), Author = me, TextContent = "x" }, new { UID = UID128.New(), Author = other, TextContent = "y" } },
                MoreCommentsAvailable = true
            };
            // The single-comment reply holds only the comment by other, whom the authors list does
            // not include.
            _fixture.Use(($"GET comments/{node}", feed), ($"GET comments/single/{node}", new { Authors = feed.Authors, Comments = feed.Comments.Skip(1) }));
            try
            {
                (CurrentUser.UID, CurrentUser.IsAdmin) = (me, false);
                var result = await Comments.GetCommentsFor(node, 10);
                Assert.True(result.MoreCommentsAvailable);
                // Authors are joined by UID. The current user's comment gets its author name and
                // may be edited by its author. other has no author entry, so its name is null, and
                // editing is refused when not admin.
                Assert.Equal(new[] { ("Me", true), (null, false) }, result.Comments.Select(c => (c.Author.Name, c.CanEdit)));
                Assert.Equal(other, result.Comments[1].Author.UID);

                CurrentUser.IsAdmin = true;
                // As admin, the comment by other becomes editable.
                Assert.True((await Comments.GetComment(node)).CanEdit);
                Assert.Equal($"GET /api/comments/{node}?skip=10&limit=50", _fixture.Sent[0]);
            }
            finally
            {
                (CurrentUser.UID, CurrentUser.IsAdmin) = (oldUid, oldAdmin);
            }
        }

        [Fact]
        public async Task Notes_are_created_updated_and_deleted()
        {
            var note = UID128.New();
            _fixture.Use(("PUT notes/new", note));

            Assert.Equal(note, await Notes.NewAsync());
            await Notes.UpdateAsync(note, "T", "<p/>", "icon");
            await Notes.DeleteAsync(note);

            // With no related UID, the relatedUID parameter is sent empty.
            Assert.Equal(new[] { "PUT /api/notes/new?relatedUID=", "POST /api/notes/update", $"DELETE /api/notes/delete?uid={note}" }, _fixture.Sent);
            Assert.Equal($"{{\"UID\":\"{note}\",\"Title\":\"T\",\"HTML\":\"<p/>\",\"Icon\":\"icon\"}}", _fixture.Received[1].Body);
        }

        [Fact]
        public async Task Calendar_events_are_listed_by_date_range_and_deleted()
        {
            var cal = UID128.New(); var ev = UID128.New();
            var start = new DateTimeOffset(2024, 5, 1, 8, 0, 0, TimeSpan.FromHours(2));
            _fixture.Use(($"POST calendar/{cal}/events", new[] { new { }, new { } }), ($"GET calendar/{cal}/first-day-of-week", "Monday"));

            Assert.Equal(2, (await Calendar.ListCalendarEvents(cal, start, start.AddDays(7))).Length);
            Assert.Equal("Monday", await Calendar.GetFirstDayOfWeek(cal));
            await Calendar.ChangeAttendance(ev, (CalendarEventRecurrentEventEditType)1, (CalendarEventAttendanceTypes)2);

            Assert.Equal(new[] { $"POST /api/calendar/{cal}/events", $"GET /api/calendar/{cal}/first-day-of-week",
                $"POST /api/calendar/event/{ev}/change-attendance?recurrentEventEditType=1&attendanceType=2" }, _fixture.Sent);
            // Start and end keep their +02:00 offset in the body, and the end falls seven days
            // after the start.
            Assert.Equal("{\"Start\":\"2024-05-01T08:00:00+02:00\",\"End\":\"2024-05-08T08:00:00+02:00\"}", _fixture.Received[0].Body);
        }

        [Fact]
        public async Task Time_zones_are_fetched_once_and_again_after_a_failure()
        {
            // The time-zone fetch fails with 500, so the first call must throw.
            _fixture.Use(("500 GET calendar/time-zones", "down"));
            await Assert.ThrowsAnyAsync<Exception>(() => Calendar.ListTimeZones());

            _fixture.Use(("GET calendar/time-zones", new Dictionary<string, object> { ["UTC"] = new { } }));
            Assert.Equal("UTC", (await Calendar.ListTimeZones()).Keys.Single());
            // The result of a successful fetch is kept, so later calls get the very same
            // dictionary. Only one request is recorded after the second Use, which shows the
            // failed call left nothing cached.
            Assert.Same(await Calendar.ListTimeZones(), await Calendar.ListTimeZones());
            Assert.Single(_fixture.Received);
        }

        [Fact]
        public async Task Contacts_are_looked_up_and_logo_addresses_need_no_request()
        {
            var contact = UID128.New(); var org = UID128.New();
            _fixture.Use(("POST contacts/from-email", contact), ("GET contacts/list-contact-sources", new[] { "Mail", "CRM" }), ($"GET contacts/org/{org}", new { }));

            Assert.Equal(contact, await Contacts.FromEmail("a+b@x.io"));
            Assert.Equal(new[] { "Mail", "CRM" }, await Contacts.ListContactSources());
            Assert.NotNull(await Contacts.GetOrganizationData(org));
            Assert.Equal("https://metadata.example/api/companies/logo?domain=www.acme.io", Metadata.GetCompanyLogoUrlSafe("https://www.acme.io/about"));
            Assert.EndsWith("domain=example.com", Metadata.GetCompanyLogoUrlSafe("not a url"));
            Assert.Equal(window.location.origin + "/api/users/user/no-photo", Metadata.GetCompanyLogo("acme.io").FallbackSource);

            // The plus and at signs in the email are percent-escaped in the query.
            Assert.Equal(new[] { "POST /api/contacts/from-email?email=a%2Bb%40x.io", "GET /api/contacts/list-contact-sources", $"GET /api/contacts/org/{org}" }, _fixture.Sent);
        }
    }
}
