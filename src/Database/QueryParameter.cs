using System;
using System.Data;

namespace Weldato.Dentrix.Core.Database
{
    /// One positional parameter of a query, with the type and size the
    /// driver binds it as.
    internal sealed class QueryParameter
    {
        /// The size of the char(30) patient guid column.
        internal const int PatientGuidSize = 30;

        public QueryParameter(DbType type, int size, object value)
        {
            Type = type;
            Size = size;
            Value = value;
        }

        public DbType Type { get; }

        public int Size { get; }

        public object Value { get; }

        internal static QueryParameter PatientGuid(string patientGuid)
        {
            return new QueryParameter(DbType.AnsiString, PatientGuidSize, patientGuid);
        }

        internal static QueryParameter Integer(int value)
        {
            return new QueryParameter(DbType.Int32, sizeof(int), value);
        }

        internal static QueryParameter Timestamp(DateTime value)
        {
            return new QueryParameter(DbType.DateTime, 0, value);
        }
    }
}
