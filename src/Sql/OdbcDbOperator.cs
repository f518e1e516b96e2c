using System;
using System.Data;
using System.Data.Odbc;

#region OdbcDbOperator
namespace Grove.Sql
{
	/// <summary>
	/// summary of the Odbc DbOperator class
	/// </summary>
	class OdbcDbOperator : DbOperatorFactory
	{
		/// <summary>
		/// Records the provider type so that EntityDbBase can choose a matching parameter cache.
		/// </summary>
		public OdbcDbOperator(string connectionString) : base(connectionString) 
		{
			DBType=DataBaseType.Odbc;
		}
		
		protected override IDbConnection CreateConnection()
		{
			// Opened immediately; the base class caches the open connection.
			OdbcConnection conn = new OdbcConnection(ConnectionString);
			conn.Open();
			return conn;
		}
		protected override IDbCommand CreateCommand(string cmdText)
		{	
			// Uses the shared connection, and enlists in the pending transaction if one exists.
			OdbcCommand cmd = new OdbcCommand(cmdText, (OdbcConnection)Connection);
			if(IsStoredProcedure)
				cmd.CommandType=CommandType.StoredProcedure;
			if(_tran != null && _tran.Connection != null)
				cmd.Transaction = (OdbcTransaction)_tran;
			if(Parameters.Count>0)
			{
				OdbcParameter OdbcP;
				// Each parameter is rebuilt as an ODBC parameter carrying name, value, direction
				// and DbType; size, precision and scale are not copied.
				foreach(IDataParameter param in Parameters)
				{
					OdbcP=new OdbcParameter(param.ParameterName, param.Value);
					OdbcP.Direction=param.Direction;
					OdbcP.DbType=param.DbType;
					cmd.Parameters.Add(OdbcP);
				}
			}
			return cmd;
		}
		/// <summary>
		/// With non query return value Instance of executive SQL sentence updated result set
		/// for specified connection of the Instance to read data
		/// </summary>
		/// <param name="cmdText">SQL command</param>
		/// <param name="list">
		/// Instance of field entity name
		/// </param>
		/// <param name="tableName"> length name  of the mappings</param>
		/// <returns>datastream</returns>
		public override  int ExecDataSet(string cmdText,EntityData entity,string tableName)
		{
			int r = 0;
			try 
			{
				IDbCommand cmd = CreateCommand(cmdText);
				// The adapter receives an already-open connection, so Fill leaves it open.
				OdbcDataAdapter oda = new OdbcDataAdapter((OdbcCommand)cmd);
				if(tableName!=null)
					r=oda.Fill(entity,tableName);
				else
					r=oda.Fill(entity);
				return r;
			} 
			catch(Exception exp) 
			{
				throw ExceptionManager.DbOperator_CannotAvailablyExecute(exp , cmdText);
			} 
		}

		/// <summary>
		/// With non query return value Instance of executive SQL sentence return changed result set
		/// </summary>
		/// <param name="cmdText">SQL command</param>
		/// <param name="startRecord">Start record</param>
		/// <param name="maxRecord">Top count</param>
		/// <param name="entity">
		/// Instance of field entity name
		/// </param>
		/// <param name="tableName"> length name  of the mappings</param>
		/// <returns>instance of DataSet</returns>
		public override int ExecDataSet(string cmdText,EntityData entity,int startRecord,int maxRecord,string tableName)
		{
			int rows = 0;
			
			try 
			{
				IDbCommand cmd = CreateCommand(cmdText);
				OdbcDataAdapter oda = new OdbcDataAdapter((OdbcCommand)cmd);

				// A fresh table is added when no name is given, and its generated name becomes
				// the fill target.
				if(tableName == null)
				{
					entity.Tables.Add();
					tableName=entity.CurrentTable.TableName;
				}
				// startRecord is zero-based. For example 20 and 10 fill rows 21 to 30 of the
				// result, and the skipped rows are still read from the server.
				rows=oda.Fill(entity,startRecord,maxRecord,tableName);
				
				return rows;
			} 
			catch(Exception exp) 
			{
				throw ExceptionManager.DbOperator_CannotAvailablyExecute(exp , cmdText);
			}
		}

	}
}
#endregion
