using System;
using System.Data;
using System.Data.OleDb;

#region OleDbOperator
namespace Grove.Sql
{
	/// <summary>
	/// summary of the OleDb DbOperator class
	/// </summary>
	class OleDbOperator : DbOperatorFactory
	{
		public OleDbOperator(string connectionString) : base(connectionString) 
		{
			// Records the provider type so that EntityDbBase can choose a matching parameter
			// cache.
			DBType=DataBaseType.OleDb;
		}
		
		protected override IDbConnection CreateConnection()
		{
			// Opened immediately; the base class caches the open connection.
			OleDbConnection conn = new OleDbConnection(ConnectionString);
			conn.Open();
			return conn;
		}
		protected override IDbCommand CreateCommand(string cmdText)
		{	
			// Uses the shared connection, and enlists in the pending transaction if one exists.
			OleDbCommand cmd = new OleDbCommand(cmdText, (OleDbConnection)Connection);
			if(IsStoredProcedure)
				cmd.CommandType=CommandType.StoredProcedure;
			if(_tran != null && _tran.Connection != null)
				cmd.Transaction = (OleDbTransaction)_tran;
			if(Parameters.Count>0)
			{
				OleDbParameter OleP;
				// Each parameter is rebuilt as an OleDb parameter carrying name, value, direction
				// and DbType. OLE DB binds parameters by position, so list order matters.
				foreach(IDataParameter param in Parameters)
				{
					OleP=new OleDbParameter(param.ParameterName, param.Value);
					OleP.Direction=param.Direction;
					OleP.DbType=param.DbType;
					cmd.Parameters.Add(OleP);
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
				OleDbDataAdapter oda = new OleDbDataAdapter((OleDbCommand)cmd);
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
				OleDbDataAdapter oda = new OleDbDataAdapter((OleDbCommand)cmd);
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
