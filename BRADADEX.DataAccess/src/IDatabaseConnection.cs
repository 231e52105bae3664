using System;
using System.Data;

namespace BRADADEX.DataAccess
{
    /// <summary>
    /// An open connection to the BRADADEX database that hands out commands for SQL text.
    /// </summary>
    public interface IDatabaseConnection : IDisposable
    {
        IDbCommand CreateCommandFor(string sql);
    }
}
