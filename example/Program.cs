/*
 * Runs one pass over the client calls against a local server started from the replies in
 * replies.json. The page address is set to that server first, because REQ.New builds every request
 * URL from window.location.href. Sign-in stores the returned UID and token in CurrentUser, and REQ
 * adds the token as a Bearer header to later requests. A notification handler is registered before
 * the socket connects, and then the search, label and setting calls run in turn. The program waits
 * for a first notification or five seconds, then closes the socket and stops the server.
 */
using Mosaik;
using Mosaik.API;
using Mosaik.Backend;
using Mosaik.Schema;
using Newtonsoft.Json.Linq;
using UID;
using static H5.Core.dom;

namespace Mosaik.Example
{
    public static class Program
    {
        public static async Task Main()
        {
            // The page's part: start the back-end stand-in and point the page's address at it.
            var server = await StubServer.StartAsync(StubServer.ReadReplies(Path.Combine(AppContext.BaseDirectory, "replies.json")));
            window.location.href = server.BaseUrl;

            // Sign in and keep the user and token the answer names.
            var login = JObject.Parse(await Login.DoLogin(new Login.LoginData { Username = "ada", Password = "secret" }));
            CurrentUser.UID = new UID128((string)login["UID"]);
            CurrentUser.BearerToken = (string)login["Token"];
            Console.WriteLine($"signed in as {CurrentUser.UID}");

            var message = new TaskCompletionSource<string>();
            Websocket.SubscribeForever(SocketMsgType.Notification, data =>
            {
                Console.WriteLine($"websocket: {data}");
                // TrySetResult returns false instead of throwing once the task is complete, so
                // later notifications are only printed.
                message.TrySetResult(data);
            });
            Websocket.Connect(server.BaseUrl);

            var result = await Search.SearchAsync(new SearchRequest { Query = new SearchQuery { Value = "report" } });
            Console.WriteLine($"search: {result.Count} results, {result.Results.Count()} hits");

            var nodes = new[] { new UID128("5zr3QA7YeEEBY3ABp3e2zS"), new UID128("8iq9y7AjzQHb6BAEcn6zJ4") };
            var labels = await Aggregated.GetMultipleNodeLabelsAsync(nodes, "Name");
            foreach (var label in labels)
            {
                Console.WriteLine($"label: {label.Key} = {label.Value}");
            }

            await AISearch.SettingSaver().UpdateAsync(preferences => preferences.Fields["Enabled"] = true);
            Console.WriteLine("setting saved");

            await Task.WhenAny(message.Task, Task.Delay(5000));
            Websocket.Disconnect();
            // Let the socket's closing handshake finish before the stand-in goes away.
            await Task.Delay(500);
            await server.StopAsync();
        }
    }
}
