using System.Linq;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Notes
{
    /// The rules a clinical note's text must meet before it is written, and
    /// how a stored note is compared with it.
    internal sealed class NoteText
    {
        internal const int MaxLength = 4000;

        private readonly AnsiText ansi;

        public NoteText(AnsiText ansi)
        {
            this.ansi = ansi;
        }

        /// Equal once both have LF line breaks and no trailing white space.
        internal static bool Matches(string stored, string text)
        {
            return Normalized(stored) == Normalized(text);
        }

        /// CRLF line breaks, trimmed; InvalidRequest when empty, too long,
        /// holding a control character other than CR, LF or tab, or not
        /// storable in the ANSI code page.
        internal string Prepare(string raw)
        {
            string text = LineFeeds(raw).Replace("\n", "\r\n").Trim();
            if (text.Length == 0
                || text.Length > MaxLength
                || text.Any(c => char.IsControl(c) && c != '\r' && c != '\n' && c != '\t')
                || !ansi.CanStore(text))
            {
                throw new BridgeException(ErrorCode.InvalidRequest);
            }

            return text;
        }

        private static string Normalized(string text)
        {
            return LineFeeds(text).TrimEnd();
        }

        private static string LineFeeds(string text)
        {
            return text.Replace("\r\n", "\n").Replace('\r', '\n');
        }
    }
}
