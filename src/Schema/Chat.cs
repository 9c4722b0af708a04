// Mosaik.Schema: AI assistants, chats and chat messages.
namespace Mosaik.Schema
{
    public class AIAssistantTemplate : PlainObject
    {
    }

    public class ChatAIDraftEmailRequest : PlainObject
    {
    }

    public class ChatAIModelState : PlainObject
    {
    }

    public class ChatAI_Message : PlainObject
    {
    }

    public class ChatMetadata : PlainObject
    {
    }

    /// <summary>
    /// Prompt and UIDs are typed properties. Any other field of the JSON still lands in the
    /// inherited Fields dictionary.
    /// </summary>
    public class CustomChatWithNode : PlainObject
    {
        public string Prompt { get; set; }
        public UID128[] UIDs { get; set; }
    }

    public class MessageContext : PlainObject
    {
    }
}
