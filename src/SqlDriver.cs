/*
 * Abstract base that each database driver extends with its connection factory, parameter prefix,
 * identity and paging SQL, and schema loading. SqlQuery reaches a database only through these
 * members.
 */
using System.Data;

namespace ZALRAVAN.Wheels.Sql
{
	public abstract class SqlDriver
	{

        protected string connectionString;
        /// <summary>
        /// Created before any derived constructor body runs, so the InitializeDatabaseInfo call
        /// made there can fill it. Drivers only add entries to it.
        /// </summary>
        protected DatabaseInfo databaseInfo = new DatabaseInfo();

		#region Abstracts

        public abstract IDbConnection GetConnection();
        public abstract string ParameterPrefix { get; }
        public abstract string IdentityQuery { get; }
        public abstract string LimitQuery(string query, int offset, int count);
        public abstract void InitializeDatabaseInfo();

        #endregion

        #region Members

        /// <summary>
        /// The connectionstring used for the connection to the database
        /// </summary>
        public string ConnectionString
        {
            get { return this.connectionString; }
            set { connectionString = value; }
        }

        /// <summary>Contains information about the database</summary>
        public DatabaseInfo DatabaseInfo
        {
            get { return this.databaseInfo; }
        }

        #endregion

    }

}
