/*
 * Fetches the context around one chat message by UID, asking for five earlier and five later
 * messages unless the caller sets other counts.
 */
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Threading.Tasks;
using UID;

namespace Mosaik.API
{
    public static class ChatMessages
    {
        public static Task<MessageContext> GetMessageContext(UID128 uid, int numPrevious = 5, int numNext = 5)
        {
            var req = REQ.New("chatmessages", "message-context", uid);

            return req
                .WithParameter("numPrevious", numPrevious.ToString())
                .WithParameter("numNext", numNext.ToString())
                .GetAsync<MessageContext>();
        }
    }
}
