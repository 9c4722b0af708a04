// Mosaik.Schema: desktop app accounts, plans, updates, emails, clipboard, hot keys and preferences.
namespace Mosaik.Schema
{
    /// <summary>
    /// Like the other classes in this file, it declares no properties; each field of its JSON is
    /// kept in the Fields dictionary from PlainObject and written back unchanged.
    /// </summary>
    public class CreateAccountRequest : PlainObject
    {
    }

    public class ConfirmAccountRequest : PlainObject
    {
    }

    public class ConnectWorkspaceResponse : PlainObject
    {
    }

    /// <summary>
    /// PlanType and PriceType declare no named members, so any value prints as its number.
    /// </summary>
    public enum PlanType
    {
    }

    public enum PriceType
    {
    }

    public class PricePlans : PlainObject
    {
    }

    public class PlanInformation : PlainObject
    {
    }

    public class UpdateInformation : PlainObject
    {
    }

    public class WebsiteChangelog : PlainObject
    {
    }

    public class SimpleSearchResult : PlainObject
    {
    }

    /// <summary>
    /// Empty like the other enums in this file; only the number of a value is available.
    /// </summary>
    public enum EmailAction
    {
    }

    public class DraftEmail : PlainObject
    {
    }

    public class MoveEmailTargets : PlainObject
    {
    }

    public enum FileSelectorType
    {
    }

    public class ClipboardOptions : PlainObject
    {
    }

    public class HotKeys : PlainObject
    {
    }

    public class HotkeyStatus : PlainObject
    {
    }

    /// <summary>
    /// The preference classes below add nothing to PlainObject, so a preference is read and changed
    /// through Fields by its JSON name.
    /// </summary>
    public class AppPreferences : PlainObject
    {
    }

    public class CalendarPreferences : PlainObject
    {
    }

    public class ContactsPreferences : PlainObject
    {
    }

    public class FileContentPreferences : PlainObject
    {
    }

    public class NotesPreferences : PlainObject
    {
    }

    public class StorageInformation : PlainObject
    {
    }

    public class ChangeBoost : PlainObject
    {
    }

    public class RecentHomeViewElement : PlainObject
    {
    }
}
