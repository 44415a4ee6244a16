/*
 * Keeps the About and update dialogs' fixed texts as constants in a class nested inside the
 * partial AboutWindow, so any part of that partial class can use them without qualification.
 */
namespace ELDALIA.LORDEBEX.Help.Wpf.UI.Windows
{
    public partial class AboutWindow
    {
        /// <summary>
        /// Texts shown by the About and update dialogs.
        /// </summary>
        internal static class STRINGS
        {
            /// <summary>
            /// The trailing space matters: appending "Sample Editor" gives "About Sample Editor".
            /// </summary>
            public const string TitlePrefix = "About ";
            public const string Unknown = "Unknown";
            public const string Empty = "";
            public const string Dot = ".";
            public const string MailTo = "mailto:";
            public const string EmDash = "—";
            public const string UpdateCaption = "Update";
        }
    }
}
