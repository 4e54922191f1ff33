using System.Text;

namespace Weldato.Dentrix.Core.Notes
{
    /// Dentrix stores text in the PC's ANSI code page: what that code page
    /// cannot hold would be stored as something else.
    internal sealed class AnsiText
    {
        private readonly Encoding ansi;

        public AnsiText(Encoding ansi)
        {
            this.ansi = ansi;
        }

        /// True when the text comes back unchanged through the code page.
        internal bool CanStore(string text)
        {
            return ansi.GetString(ansi.GetBytes(text)) == text;
        }
    }
}
