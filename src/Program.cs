using System;
using Weldato.Dentrix.Core.Dentrix;

namespace Weldato.Dentrix.Core
{
    /// The start on a Dentrix PC: the real machine, API and dialog, and the
    /// console.
    internal static class Program
    {
        internal static int Main()
        {
            return Bridge.Run(
                new WindowsDentrixMachine(),
                new DentrixApi(),
                new Win32PassphraseDialog(),
                Console.In,
                Console.Out,
                Console.Error);
        }
    }
}
