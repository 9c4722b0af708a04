// Mosaik.Schema: desktop app accounts, plans, updates, emails, clipboard, hot keys and preferences.
namespace Mosaik.Schema
{
    public class CreateAccountRequest
    {
    }

    public class ConfirmAccountRequest
    {
    }

    public class ConnectWorkspaceResponse
    {
    }

    public enum PlanType
    {
    }

    public enum PriceType
    {
    }

    public class PricePlans
    {
    }

    public class PlanInformation
    {
    }

    public class UpdateInformation
    {
    }

    public class WebsiteChangelog
    {
    }

    public class SimpleSearchResult
    {
    }

    public enum EmailAction
    {
    }

    public class DraftEmail
    {
    }

    public class MoveEmailTargets
    {
    }

    public enum FileSelectorType
    {
    }

    public class ClipboardOptions
    {
    }

    public class HotKeys
    {
    }

    public class HotkeyStatus
    {
    }

    public class AppPreferences
    {
    }

    public class CalendarPreferences
    {
    }

    public class ContactsPreferences
    {
    }

    public class FileContentPreferences
    {
    }

    public class NotesPreferences
    {
    }

    public class StorageInformation
    {
    }

    public class ChangeBoost
    {
    }

    public class RecentHomeViewElement
    {
    }
}
