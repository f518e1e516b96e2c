using System;
using System.Collections;
using System.Data;
using System.Data.Odbc;

namespace Grove.Sql
{
	/// <summary>
	/// Odbc database concrete factory impliment interface Grove.Sql.IDbParameterCache
	/// </summary>
	internal class OdbcParameterCache : DbParameterCacheFactory
	{
		public OdbcParameterCache() {}

		protected override IDataParameter NewDataParameter(string paramName,object value)
		{	
			return new OdbcParameter(paramName,value);
		}

		/// <summary>
		/// build Odbc database Parameter array from stored procedure command text 
		/// </summary>
		/// <param name="commandText">
		/// SQL command 
		/// </param>
		/// <returns>Array of IDbDataParameter</returns>
		protected override ArrayList GetSqlParameters(string commandText)
		{
			// Text commands have no parameter derivation for ODBC, so text entries with values
			// always throw.
			throw ExceptionManager.DbParameterCache_NotSupportedCmdTextBuild("unspport odbc db text command parameter build");
		}
		
		/// <summary>
		/// Build Odbc database Parameter array from Database Stored Procedure 
		/// </summary>
		/// <param name="spName">
		/// Database's stored procedure name
		/// </param>
		/// <returns>Array of IDbDataParameter</returns>
		protected override ArrayList GetSpParameters(string spName,string connectionString)
		{
			using ( OdbcConnection cn= new OdbcConnection(connectionString) )
			{
				using (OdbcCommand cmd=new OdbcCommand(spName,cn) )
				{
					cn.Open();
					cmd.CommandType=CommandType.StoredProcedure;
					// This queries the server for the procedure's parameter list and needs an open
					// connection, hence the Open call above.
					OdbcCommandBuilder.DeriveParameters(cmd);
					// Drops the first derived parameter, the return value, so the list matches the
					// caller's value array. Direction of the rest is kept.
					cmd.Parameters.RemoveAt(0);
					ArrayList parameters=new ArrayList(cmd.Parameters.Count);
					// Copied into an ArrayList so the list outlives the disposed command.
					for(int i=0; i<cmd.Parameters.Count ;i++) 
						parameters.Add(cmd.Parameters[i]);
					return parameters;
				}
			}
		}

	}

}
