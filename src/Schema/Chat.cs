// Mosaik.Schema: AI assistants, chats and chat messages.
namespace Mosaik.Schema
{
    public class AIAssistantTemplate
    {
    }

    public class ChatAIDraftEmailRequest
    {
    }

    public class ChatAIModelState
    {
    }

    public class ChatAI_Message
    {
    }

    public class ChatMetadata
    {
    }

    public class CustomChatWithNode
    {
        public string Prompt { get; set; }
        public UID128[] UIDs { get; set; }
    }

    public class MessageContext
    {
    }
}
