// Stand-in: starts the bridge on the stand-in Dentrix PC that dentrix-pc.sh lays.
using System;
using Weldato.Dentrix.Core;

namespace Weldato.Dentrix.StandIn
{
    internal static class Program
    {
        internal static int Main()
        {
            var machine = new StandInMachine(Environment.GetEnvironmentVariable("DENTRIX_PC"));
            var dentrix = new StandInDentrix(machine, Environment.GetEnvironmentVariable("DENTRIX_PC_ODBC"));
            return Bridge.Run(machine, dentrix, dentrix, Console.In, Console.Out, Console.Error);
        }
    }
}
