/*
 * Client calls for AI chat: starting chats with or without nodes, running prompts and summaries,
 * posting and replacing messages, listing chats and messages, managing assistant templates and
 * their knowledge sources, and checking the model runner. Methods that start a chat return
 * ChatMetadata, while message-posting and command calls return a UID128 read from the response.
 * Optional values such as assistantUID and chatName go through WithParameterIfNotEmpty, while
 * required ones use WithParameter.
 */
using H5;
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Tesserae;
using UID;
using H5.Core;

namespace Mosaik.API
{
    public static class ChatAI
    {
        public static Task CancelChat(UID128 chatUID)
        {
            var req = REQ.New("chatai", "cancel")
                .WithParameter("chatUID", chatUID);

            return req.PostAsync();
        }

        /// <summary>
        /// The assistant UID is the only input; no node or prompt is attached.
        /// </summary>
        public static Task<ChatMetadata> NewChat(UID128 assistantUID)
        {
            var req = REQ.New("chatai", "new-chat");
            req.WithParameterIfNotEmpty("assistantUID", assistantUID);

            return req.PostAsync<ChatMetadata>();
        }

        /// <summary>
        /// The node UID is required and, unlike the assistant UID, goes through plain
        /// WithParameter.
        /// </summary>
        public static Task<ChatMetadata> NewChatWithNode(UID128 assistantUID, UID128 uid)
        {
            var req = REQ.New("chatai", "new-node-chat");

            req.WithParameterIfNotEmpty("assistantUID", assistantUID);
            req.WithParameter("uid", uid);

            return req.PostAsync<ChatMetadata>();
        }

        /// <summary>
        /// Node UIDs go in the body as an array rather than as parameters.
        /// </summary>
        public static Task<ChatMetadata> NewChatWithNodes(UID128 assistantUID, UID128[] uids)
        {
            var req = REQ.New("chatai", "new-nodes-chat");
            req.WithParameterIfNotEmpty("assistantUID", assistantUID);

            return req.WithBody(uids).PostAsync<ChatMetadata>();
        }

        /// <summary>
        /// Wraps the single UID in a one-element array so this call reuses the same endpoint and
        /// CustomChatWithNode body as RunPromptOnNodes.
        /// </summary>
        public static Task<ChatMetadata> RunPromptOnNode(UID128 assistantUID, UID128 uid, string prompt, string chatName = null)
        {
            var req = REQ.New("chatai", "new-node-chat-with-prompt");
            req.WithParameterIfNotEmpty("assistantUID", assistantUID);

            var body = new CustomChatWithNode
            {
                Prompt = prompt,
                UIDs = new UID128[] { uid }
            };

            return req.WithBody(body)
                .WithParameterIfNotEmpty("chatName", chatName)
                .PostAsync<ChatMetadata>();

        }

        public static Task<ChatMetadata> RunPromptOnNodes(UID128 assistantUID, UID128[] uids,
            string prompt, string chatName = null)
        {
            var req = REQ.New("chatai", "new-node-chat-with-prompt");
            req.WithParameterIfNotEmpty("assistantUID", assistantUID);

            var body = new CustomChatWithNode
            {
                Prompt = prompt,
                UIDs = uids
            };

            req.WithBody(body).WithParameterIfNotEmpty("chatName", chatName);

            return req.PostAsync<ChatMetadata>();
        }

        /// <summary>
        /// Like NewChatWithNode, but it uses the summary endpoint and accepts an optional chat
        /// name.
        /// </summary>
        public static Task<ChatMetadata> SummarizeNode(UID128 assistantUID, UID128 uid, string chatName = null)
        {
            var req = REQ.New("chatai", "new-node-summary");
            req.WithParameterIfNotEmpty("assistantUID", assistantUID);
            req.WithParameter("uid", uid);
            req.WithParameterIfNotEmpty("chatName", chatName);

            return req.PostAsync<ChatMetadata>();
        }

        public static Task<ChatMetadata> SummarizeNodes(UID128 assistantUID, UID128[] uids, string chatName = null)
        {
            var req = REQ.New("chatai", "new-node-summaries");
            req.WithParameterIfNotEmpty("assistantUID", assistantUID);
            req.WithParameterIfNotEmpty("chatName", chatName);

            return req.WithBody(uids).PostAsync<ChatMetadata>();
        }

        /// <summary>
        /// The message text is the raw string body, while the chat UID and the simple flag are
        /// parameters.
        /// </summary>
        public static Task<UID128> PostMessage(UID128 chatUID, string message, bool simple = false)
        {
            var req = REQ.New("chatai", "post-message")
                .WithParameter("chatUID", chatUID)
                .WithParameter("simple", simple.ToString())
                .WithStringBody(message);

            return req.PostAsync<UID128>();
        }

        /// <summary>
        /// Uses the same post-message endpoint as PostMessage, adding a messageUID parameter to
        /// name the message being replaced; no simple flag is sent.
        /// </summary>
        public static Task<UID128> ReplaceMessage(UID128 chatUID, UID128 messageUID, string message)
        {
            var req = REQ.New("chatai", "post-message")
                .WithParameter("chatUID", chatUID);

            req.WithStringBody(message);
            req.WithParameter("messageUID", messageUID);

            return req.PostAsync<UID128>();
        }

        public static Task DeleteChat(UID128 chatUID)
        {
            var req = REQ.New("chatai", "delete-chat")
                .WithParameter("chatUID", chatUID);

            return req.DeleteAsync<UID128>();
        }

        /// <summary>
        /// The parameter order is limit then skip, the reverse of Audit.List; limit 20 with skip 40
        /// asks for the third page of twenty.
        /// </summary>
        public static Task<ReadOnlyArray<ChatMetadata>> ListChats(int limit = 20, int skip = 0)
        {
            var req = REQ.New("chatai", "list-chats");

            return req.WithParameter("limit", limit.ToString())
                .WithParameter("skip", skip.ToString())
                .GetAsync<ReadOnlyArray<ChatMetadata>>();
        }

       public static Task<ChatAI_Message[]> ListMessages(UID128 chatUID)
       {
            var req = REQ.New("chatai", "list-messages")
                .WithParameter("chatUID", chatUID);

            return req.GetAsync<ChatAI_Message[]>();
       }

        /// <summary>
        /// Posts the source email in the body and the chat UID as a parameter; callers get only
        /// completion from the returned Task.
        /// </summary>
        public static Task GenerateEmail(UID128 chatUID, ChatAIDraftEmailRequest sourceEmail)
        {
            var req = REQ.New("chatai", "generate-email");

            return req
                .WithParameter("chatUID", chatUID)
                .WithBody(sourceEmail)
                .PostAsync<UID128>();
        }

        /// <summary>
        /// The assistant UID is sent as the body of a PUT, not as a path segment or parameter.
        /// </summary>
        public static Task SetDefaultAIAssistantTemplate(UID128 assistantUID)
        {
            var req = REQ.New("chatai", "default-ai-assistant-template");

            return req.WithBody(assistantUID).PutAsync();
        }

        public static Task<ChatMetadata> GetChatData(UID128 chatUID)
        {
            var req = REQ.New("chatai", "chat", chatUID);

            return req.GetAsync<ChatMetadata>();
        }

        public static Task<AIAssistantTemplate[]> ListAssistants()
        {
            var req = REQ.New("chatai", "assistant", "list");

            return req.GetAsync<AIAssistantTemplate[]>();
        }

        /// <summary>
        /// AddAssistant returns the template as the server sends it back, while UpdateAssistant
        /// returns no body.
        /// </summary>
        public static Task<AIAssistantTemplate> AddAssistant(AIAssistantTemplate aiAssistantTemplate)
        {
            var req = REQ.New("chatai", "assistant", "add");

            return req.WithBody(aiAssistantTemplate).PostAsync<AIAssistantTemplate>();
        }

        public static Task UpdateAssistant(UID128 uid, AIAssistantTemplate aiAssistantTemplate)
        {
            var req = REQ.New("chatai", "assistant", "update", uid);

            return req.WithBody(aiAssistantTemplate).PostAsync();
        }

        public static Task DeleteAssistant(UID128 uid)
        {
            var req = REQ.New("chatai", "assistant", "delete", uid);

            return req.DeleteAsync();
        }

        /// <summary>
        /// Both UIDs are path segments, with the chat first and the assistant template last.
        /// </summary>
        public static Task ChangeChatAssistant(UID128 chatUID, UID128 assistantUID)
        {
            var req = REQ.New("chatai", "chat", chatUID, "ai-assistant-template", assistantUID);

            return req.PostAsync();
        }

        /// <summary>
        /// The command text is sent as a query parameter, unlike PostMessage, which sends its text
        /// as the body.
        /// </summary>
        public static Task<UID128> TriggerCommand(UID128 commandUID, string text, bool fromCommandBar)
        {
            var req = REQ.New("chatai", "trigger-command")
                .WithParameter("commandUID", commandUID)
                .WithParameter("text", text)
                .WithParameter("fromCommandBar", fromCommandBar.ToString());

            return req.PostAsync<UID128>();
        }

        public static Task<ChatAIModelState> GetModelRunnerState()
        {
            var req = REQ.New("chatai", "model-runner-state");

            return req.GetAsync<ChatAIModelState>();
        }

        /// <summary>
        /// Issued as a GET, and the response text is not returned to the caller.
        /// </summary>
        public static Task TriggerDownloadModels()
        {
            var req = REQ.New("chatai", "trigger-download-model");

            return req.GetAsync();
        }

        /// <summary>
        /// The space UIDs go in the body as the template's knowledge sources; the template UID is
        /// the last path segment.
        /// </summary>
        public static Task SetKnowledgeSources(UID128 aiAssistantTemplateUID, UID128[] spaceUIDs)
        {
            var req = REQ.New("chatai", "assistant", "set-knowledge-sources", aiAssistantTemplateUID);

            return req.WithBody(spaceUIDs).PostAsync();
        }
    }
}
