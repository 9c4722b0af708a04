/*
 * Checks the user, group, token, notification and sharing wrappers. Most requests are checked with
 * the fixture's At, which asserts the method and the path after /api/ at a given index and returns
 * the request for body checks. Indices count every request since the last Use, including requests
 * the test does not check.
 */
using Mosaik.Schema;
using static H5.Core.dom;

namespace Mosaik.API.Tests
{
    [Collection("server")]
    public class UserTests
    {
        private readonly ServerFixture _fixture;

        public UserTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _fixture.Use();
        }

        [Fact]
        public async Task Current_user_language_password_and_photo()
        {
            var user = UID128.New();
            _fixture.Use(new Dictionary<string, object> { ["POST users/language"] = "session-2", [$"GET users/user/{user}/photo/public"] = "photo-data" });

            Assert.Equal("session-2", await User.SetPreferedLanguage(Language.german_DE_de));
            await User.SetPassword(user, "pw");
            Assert.Equal("photo-data", await User.GetUserPhoto(user));
            await User.SetUserPhoto(user, new Blob(new byte[] { 1, 2, 3 }, "image/png"));

            // The language enum is sent as "de" in the query, and the string reply, "session-2",
            // is the result.
            _fixture.At(0, "POST users/language?language=de");
            Assert.Equal("{\"NewPassword\":\"pw\"}", _fixture.At(1, $"PUT users/user/{user}/set/password").Body);
            // Index 3 skips the photo GET at index 2. The upload is a multipart file part of 3
            // bytes.
            Assert.Equal("file(3 bytes)", _fixture.At(3, $"PUT users/user/{user}/photo").Body);
        }

        [Fact]
        public async Task Users_and_groups()
        {
            var (user, group, added) = (UID128.New(), UID128.New(), UID128.New());
            _fixture.Use(new Dictionary<string, object>
            {
                ["GET users/available-seats"] = new { Value = 3 },
                [$"GET users/user/{user}/accessgroups"] = new { AccessGroups = new[] { new { Name = "beta" }, new { Name = "Alpha" } } },
                [$"GET groups/group/{group}/userscount"] = new { UsersCount = 7 },
                [$"GET groups/group/{group}/isadmin/{user}"] = "True",
                ["PUT groups/group"] = $"\"{added}\"",
            });

            Assert.Equal(3, await UserManagement.AvailableUserSeats());
            // The reply lists "beta" before "Alpha" but the expected order is the reverse, so the
            // wrapper reorders the groups.
            Assert.Equal(new[] { "Alpha", "beta" }, (await UserManagement.GetUserAccessGroupsAsync(user)).Select(g => g.Name));
            Assert.Equal(7, await UserManagement.GetGroupMemberCountAsync(group));
            // The bare "True" reply is read as a boolean.
            Assert.True(await UserManagement.IsUserAdminOfGroup(group, user));
            Assert.Equal(added, await UserManagement.AddGroupAsync("Team", "d", true));
            await UserManagement.AddTwoFactorAuthentication(user, "phone");

            // Index 4 is the group creation, and the third argument is sent in the body as Hidden.
            Assert.Equal("{\"Name\":\"Team\",\"Description\":\"d\",\"Hidden\":true}", _fixture.At(4, "PUT groups/group").Body);
            // Two-factor setup sends the user UID and the device name in the query.
            _fixture.At(5, $"PUT login/ota/add?userUID={user}&name=phone");
        }

        [Fact]
        public async Task Tokens_are_created_listed_and_revoked()
        {
            var (group, token) = (UID128.New(), UID128.New());
            _fixture.Use(new Dictionary<string, object> { ["GET cce/token/endpoint"] = "cce-token", [$"GET groups/group/{group}/token"] = "team-token", ["GET token/all"] = new[] { new { } } });

            Assert.Equal("cce-token", await Tokens.CreateForCodeEndpoint("ci", "endpoint"));
            // Each token endpoint sends its purpose as a query value, as the checks below show.
            Assert.Equal("team-token", await Tokens.CreateForUploadUploadForTeam("upload", group));
            Assert.Single(await Tokens.List());
            await Tokens.Revoke(token);

            _fixture.At(0, "GET cce/token/endpoint?purpose=ci");
            _fixture.At(1, $"GET groups/group/{group}/token?purpose=upload");
            // Index 3, because the List call at index 2 is not checked.
            _fixture.At(3, $"DELETE token/{token}");
        }

        [Fact]
        public async Task Token_purpose_must_not_be_blank_and_blank_endpoint_becomes_star()
        {
            // Wait wraps task faults in AggregateException, so passing
            // Assert.Throws<ArgumentException> means each blank, empty or null purpose throws
            // synchronously, before any request is sent.
            Assert.Throws<ArgumentException>(() => Tokens.CreateForCodeEndpoint(" ", "x").Wait());
            Assert.Throws<ArgumentException>(() => Tokens.CreateForLibrary("").Wait());
            Assert.Throws<ArgumentException>(() => Tokens.CreateForZapier(null).Wait());
            Assert.Throws<ArgumentException>(() => Tokens.CreateForUploadUploadForUser("\t", UID128.New()).Wait());
            Assert.Empty(_fixture.Received);

            _fixture.Use(new Dictionary<string, object> { ["GET cce/token/*"] = "any-token" });
            // A whitespace-only endpoint is replaced by "*" in the path.
            Assert.Equal("any-token", await Tokens.CreateForCodeEndpoint("ci", " "));
        }

        [Fact]
        public async Task Notifications_are_sent_marked_and_listed()
        {
            var (group, n1, n2) = (UID128.New(), UID128.New(), UID128.New());
            _fixture.Use(new Dictionary<string, object> { ["GET notifications"] = new { } });

            // The body carries the title, and the null user restriction is sent as null rather
            // than left out.
            await Notifications.NewGroupNotification("Hi", "<b>x</b>", null, default, null, group);
            await Notifications.MarkMultipleAsRead(new[] { n1, n2 });
            Assert.NotNull(await Notifications.ListNotifications());

            var body = _fixture.At(0, $"POST notifications/group/{group}/new").Body;
            Assert.Contains("\"Title\":\"Hi\"", body);
            Assert.Contains("\"UsersToRestrictTo\":null", body);
            // Several notifications are marked in one request whose body is a JSON array of UID
            // strings.
            Assert.Equal($"[\"{n1}\",\"{n2}\"]", _fixture.At(1, "PUT notifications/markmultipleasread").Body);
        }

        [Fact]
        public async Task Sharing_grants_and_leaves()
        {
            var (node, user) = (UID128.New(), UID128.New());
            _fixture.Use(new Dictionary<string, object> { [$"POST share/{node}/remove-own-access"] = @"left \""Space\""" });

            await Share.AddUserAccess(node, new[] { user });
            await Share.GrantAdmin(node, user);
            Assert.Equal("left \"Space\"", await Share.RemoveOwnAccess(node));

            // The user UIDs are sent in the body as a JSON array.
            Assert.Equal($"[\"{user}\"]", _fixture.At(0, $"POST share/{node}/add-access").Body);
            _fixture.At(1, $"POST share/{node}/grant-admin/{user}");
        }
    }
}
