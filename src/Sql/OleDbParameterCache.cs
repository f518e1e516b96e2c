using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;


namespace Grove.Sql
{
	/// <summary>
	/// OleDB database concrete factory impliment interface Grove.Sql.IDbParameterCache
	/// </summary>
	internal class OleDbParameterCache : DbParameterCacheFactory
	{
		public OleDbParameterCache() { }

		protected override IDataParameter NewDataParameter(string paramName,object value)
		{	
			return new OleDbParameter(paramName,value);
		}

		/// <summary>
		/// build Sql sample in OleDB database Parameter array from stored procedure command text 
		/// </summary>
		/// <param name="commandText">
		/// SQL command text
		/// </param>
		/// <returns>Array of IDbDataParameter</returns>
		protected override ArrayList GetSqlParameters(string commandText)
		{
			// Text commands have no parameter derivation for OLE DB, so text entries with values
			// always throw.
			throw ExceptionManager.DbParameterCache_NotSupportedCmdTextBuild("unspport oledb text command parameter build");
		}

		/// <summary>
		/// build OleDB database Parameter array from Database Stored Procedure 
		/// </summary>
		/// <param name="spName">
		/// Database's stored procedure name
		/// </param>
		/// <returns>Array of IDbDataParameter</returns>
		protected override ArrayList GetSpParameters(string spName,string connectionString)
		{
			using ( OleDbConnection cn= new OleDbConnection(connectionString) )
			{
				using (OleDbCommand cmd=new OleDbCommand(spName,cn) )
				{
					cn.Open();
					cmd.CommandType=CommandType.StoredProcedure;
					// This queries the server for the procedure's parameter list and needs an open
					// connection, hence the Open call above.
					OleDbCommandBuilder.DeriveParameters(cmd);
					// Drops the first derived parameter, the return value, so positional values
					// line up.
					cmd.Parameters.RemoveAt(0);
					ArrayList parameters=new ArrayList(cmd.Parameters.Count);
					for(int i=0; i<cmd.Parameters.Count ;i++) 
						parameters.Add(cmd.Parameters[i]);
					return parameters;
				}
			}
		}

	}

}
