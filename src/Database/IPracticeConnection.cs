using System;
using System.Data;

namespace Weldato.Dentrix.Core.Database
{
    /// An open connection to the practice database. The SQL marks each
    /// parameter with ?, in the order the parameters are given.
    internal interface IPracticeConnection : IDisposable
    {
        /// The caller disposes the reader.
        IDataReader ExecuteReader(string sql, params QueryParameter[] parameters);
    }
}
