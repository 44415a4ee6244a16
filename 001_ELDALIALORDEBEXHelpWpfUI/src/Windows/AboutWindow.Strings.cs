namespace ELDALIA.LORDEBEX.Help.Wpf.UI.Windows
{
    public partial class AboutWindow
    {
        /// <summary>
        /// Texts shown by the About and update dialogs.
        /// </summary>
        internal static class STRINGS
        {
            public const string Title_Label_Content = "About ";
            public const string Unknown = "Unknown";
            public const string Unknown1 = "Unknown";
            public const string Empty = "";
            public const string Empty1 = "";
            public const string Dot = ".";
            public const string MailTo = "mailto:";
            public const string EmDash = "—";
            public const string Pdverup = "Update";
        }
    }
}
