/*
 * Reads the practice's name, address and phone from admin.v_practice into an immutable
 * PracticeInfo.
 */
using System.Data;

namespace Weldato.Dentrix.Core.Database
{
    /// The practice as the protocol shows it.
    internal sealed class PracticeInfo
    {
        public PracticeInfo(string name, string address, string phone)
        {
            Name = name;
            Address = address;
            Phone = phone;
        }

        public string Name { get; }

        public string Address { get; }

        public string Phone { get; }
    }

    /// Reading the practice's own details.
    internal static class PracticeQueries
    {
        /// Null when the practice table has no row.
        internal static PracticeInfo Read(IPracticeConnection connection)
        {
            const string Sql = "SELECT practice_name, address, phone FROM admin.v_practice";
            using (IDataReader reader = connection.ExecuteReader(Sql))
            {
                // Only the first row is read; any further rows are ignored.
                if (!reader.Read())
                {
                    return null;
                }

                // Ordinals follow the SELECT list: 0 is the name, 1 the address, 2 the phone.
                return new PracticeInfo(
                    PatientQueries.TrimmedOrEmpty(reader, 0),
                    PatientQueries.TrimmedOrEmpty(reader, 1),
                    PatientQueries.TrimmedOrEmpty(reader, 2));
            }
        }
    }
}
