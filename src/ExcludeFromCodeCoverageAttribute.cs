using System;

namespace Weldato.Dentrix.Core
{
    /// Marks a class that only calls what needs a real Dentrix PC; the
    /// constructor takes the reason it is left out of coverage.
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal sealed class ExcludeFromCodeCoverageAttribute : Attribute
    {
        public ExcludeFromCodeCoverageAttribute(string justification)
        {
        }
    }
}
