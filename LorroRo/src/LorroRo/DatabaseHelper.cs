/*
 * Wraps one Repository built from the company and attendance connection strings and passes each
 * SQL text straight to it, with the database chosen by origen. Results and exceptions come back
 * unchanged.
 */
using System.Data;

namespace LorroRo
{
    /// <summary>Plain reads and writes on either database (company or attendance) of a builder.</summary>
    public class DatabaseHelper
    {
        private readonly Repository _repository;

        public DatabaseHelper(string connectionStringDSN, string connectionStringAsistencia)
        {
            _repository = new Repository(connectionStringDSN, connectionStringAsistencia);
        }

        public DataTable GetRecordSet(string sql, PSDataSources origen)
        {
            return _repository.FillRecordSet(sql, origen);
        }

        public void ExecuteNonQuery(string sql, PSDataSources origen)
        {
            _repository.ExecuteNonQery(sql, origen);
        }
    }
}
