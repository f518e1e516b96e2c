using System;
using System.Web;
using System.Data;
using System.Collections;

namespace Grove.Sql
{
	/// <summary>
	/// Sql entry database data manager abstract base class
	/// </summary>
	public abstract class EntityDbBase : IDisposable
	{
		private IDbTransaction tran=null;
		private IDbOperator db=null;
		private IDbParameterCache dpc=null;
		/// <summary>
		/// Abstract property SqlEntry instance of the current EntityBase
		/// </summary>
		protected abstract DbSqlEntryCollection SqlEntries{get;}
		
		protected EntityDbBase() 
		{ 
			// Reads the "DBConnString" setting and picks the provider by sniffing it, ignoring any
			// configured database type.
			db = DbOperatorFactory.GetDbOperator(AppSettingManager.getAppSetting("DBConnString"));
			// The parameter cache must match the operator's provider, because it builds
			// provider-specific parameter objects.
			EnsureDbParameterCache(db.DBType);
		}
		protected EntityDbBase(string connectionString) 
		{ 
			db = DbOperatorFactory.GetDbOperator(connectionString);
			EnsureDbParameterCache(db.DBType);
		}
		protected EntityDbBase(IDbOperator dbo) 
		{
			db=dbo;
			EnsureDbParameterCache(db.DBType);
		}	
		
		private void EnsureDbParameterCache (DataBaseType DBType)
		{
			dpc=DbParameterCacheFactory.GetDbParameterCache(DBType);
		}

		/// <summary>
		/// Get the database type which the current object using 
		/// </summary>
		public DataBaseType DBType
		{
			get
			{
				return db.DBType;
			}
		}

		/// <summary>
		/// Start one database transaction 
		/// </summary>
		/// <returns></returns>
		public IDbTransaction BeginTransaction()
		{
			// The operator returns its existing transaction if one is open, so repeated calls
			// share it.
			tran=db.BeginTranscation();
			return tran;
		}

		/// <summary>
		/// Start one database transaction with specified
		/// System.Data.IsolationLevel value of transaction isolation level
		/// </summary>
		/// <param name="il">one of the System.Data.IsolationLevel values</param>
		/// <returns>System.Data.IDbTransaction</returns>
		public IDbTransaction BeginTransaction(IsolationLevel il)
		{
			tran=db.BeginTranscation(il);			
			return tran;
		}

		/// <summary>
		/// Manual use transaction to commit db operation 
		/// </summary>
		public void Commit()
		{
			// Does nothing without a transaction. Later commands run outside the finished
			// transaction until another one begins.
			if(tran!=null)
				tran.Commit();
		}

		/// <summary>
		/// Manual use transaction to rollback db operation
		/// </summary>
		public void Rollback()
		{
			if(tran!=null)
				tran.Rollback();
		}

		/// <summary>
		/// Call the query function to return the result of SQL Entry 
		/// </summary>
		/// <param name="entryName">SQL entry name</param>
		/// <returns>DataSet instance</returns>
		public EntityData execQuery(string entryName)
		{
			return execQuery(entryName,null,0,0);
		}

		/// <summary>
		/// Call the query function to return the result of SQL Entry
		/// </summary>
		/// <param name="entryName">SQL entry name</param>
		/// <param name="startRecord">Start record</param>
		/// <param name="maxRecord">Top count</param>
		/// <returns>DataSet instance</returns>
		public EntityData execQuery(string entryName,int startRecord,int maxRecord)
		{
			return execQuery(entryName,null,startRecord,maxRecord);
		}

		/// <summary>
		/// Call the query function to return the result of SQL Entry
		/// </summary>
		/// <param name="entryName">SQL entry name</param>
		/// <param name="tableName">the name of the table need to fill in</param>
		/// <returns>DataSet instance</returns>
		public EntityData execQuery(string entryName,string tableName)
		{
			return execQuery(entryName,tableName,0,0);
		}

		/// <summary>
		/// Call the query function to return the result of SQL Entry
		/// </summary>
		/// <param name="entryName">SQL entry name</param>
		/// <param name="tableName">the name of the table need to fill in</param>
		/// <param name="startRecord">Start record</param>
		/// <param name="maxRecord">Top count</param>
		/// <returns>DataSet instance</returns>
		public EntityData execQuery(string entryName,string tableName,int startRecord,int maxRecord)
		{
			// The cast selects the params overload with no values, so the entry's stored
			// Parameters are used as they are.
			return execQuery(entryName,tableName,startRecord,maxRecord,(object[])null);
		}
		/// <summary>
		/// Call the query function to return the result of SQL Entry
		/// </summary>
		/// <param name="entryName">SQL entry name</param>
		/// <param name="values">value of parameters</param>
		/// <returns>EntityDataset instance</returns>
		public EntityData execQuery(string entryName,params object[] values)
		{
			return execQuery(entryName,(string)null,0,0,values);
		}

		/// <summary>
		/// Call the query function to return the result of SQL Entry
		/// </summary>
		/// <param name="entryName">SQL entry name</param>
		/// <param name="values">value of parameters</param>
		/// <param name="startRecord">Start record</param>
		/// <param name="maxRecord">Top count</param>
		/// <returns>EntityDataset instance</returns>
		public EntityData execQuery(string entryName,int startRecord,int maxRecord,params object[] values)
		{
			return execQuery(entryName,(string)null,startRecord,maxRecord,values);
		}

		/// <summary>
		/// Call the query function to return the result of SQL Entry
		/// </summary>
		/// <param name="entryName">SQL entry name</param>
		/// <param name="tableName">the name of the table need to fill in</param>
		/// <param name="values">Value of parameters</param>
		/// <returns>EntityData instance</returns>
		public EntityData execQuery(string entryName,string tableName,params object[] values)
		{
			return execQuery(entryName,tableName,0,0,values);
		}

		/// <summary>
		/// Call the query function to return the result of SQL Entry
		/// </summary>
		/// <param name="entryName">SQL entry name</param>
		/// <param name="tableName">the name of the table need to fill in</param>
		/// <param name="startRecord">Start record</param>
		/// <param name="maxRecord">Top count</param>
		/// <param name="values">value of parameters</param>
		/// <returns>EntityData instance</returns>
		public EntityData execQuery(string entryName,string tableName,int startRecord,int maxRecord,params object[] values)
		{
			// An unknown entry name gives a null entry and fails on first member access.
			DbSqlEntry entry=SqlEntries[entryName];
		    EntityData ds=new EntityData();

			ArrayList parameters=entry.Parameters;
			if(values!=null)
			{
				// Derived parameters belong to this call only; the shared entry keeps its own.
				if(entry.CommandType==CommandType.Text)
					parameters=dpc.GetParameters(entry.CommandText,values);
				else
					parameters=dpc.GetParameters(entry.CommandText,values,db.ConnectionString);	
			}

			// Without parameters the operator gets an empty list, so none of its previous
			// command's parameters are sent.
			if(parameters!=null && parameters.Count>0)
				db.Parameters=parameters;
			else
				db.Parameters=new ArrayList();
			
			db.IsStoredProcedure=entry.CommandType==CommandType.StoredProcedure;

			// A maxRecord of 0 or less means no paging, and the whole result is filled.
			if(maxRecord>0)
				db.ExecDataSet(entry.CommandText,ds,startRecord,maxRecord,tableName);
			else
				db.ExecDataSet(entry.CommandText,ds,tableName);    
			return ds;
		}

		/// <summary>
		/// Call the update function to execute the SQL entry
		/// </summary>
		/// <param name="entryName">SQL entry name</param>
		/// <returns>result count</returns>
		public int execUpdate(string entryName)
		{
			return execUpdate(entryName,null);
		}

		/// <summary>
		/// Call the update function to execute the SQL entry
		/// </summary>
		/// <param name="entryName">SQL entry name</param>
		/// <param name="values">Parameters value array</param>
		/// <returns>result count</returns>
		public int execUpdate(string entryName,object[] values)
		{
			int i=-1;
			DbSqlEntry entry=SqlEntries[entryName];
					// Same preparation as execQuery.
					ArrayList parameters=entry.Parameters;
					if(values!=null)
					{
						if(entry.CommandType==CommandType.Text)
							parameters=dpc.GetParameters(entry.CommandText,values);
						else
							parameters=dpc.GetParameters(entry.CommandText,values,db.ConnectionString);	
					}

					if(parameters!=null && parameters.Count>0)
					{
						db.Parameters=parameters;
					}
					else
					{
						db.Parameters=new ArrayList();
					}
					db.IsStoredProcedure=entry.CommandType==CommandType.StoredProcedure;
					i=db.ExecNonQuery(entry.CommandText);
			return i;
		}

		/// <summary>
		/// Call the execScalar function to execute the SQL entry
		/// </summary>
		/// <param name="entryName ">Entry Name</param>
		/// <param name="values">Parameters parameter value array</param>
		/// <returns>result object</returns>
		public object execScalar(string entryName ,object[] values)
		{
			object obj=null;

			DbSqlEntry entry=SqlEntries[entryName];
					// Same preparation as execQuery.
					ArrayList parameters=entry.Parameters;
					if(values!=null)
					{
						if(entry.CommandType==CommandType.Text)
							parameters=dpc.GetParameters(entry.CommandText,values);
						else
							parameters=dpc.GetParameters(entry.CommandText,values,db.ConnectionString);	
					}

					if(parameters!=null && parameters.Count>0)
					{
						db.Parameters=parameters;
					}
					else
					{
						db.Parameters=new ArrayList();
					}

					db.IsStoredProcedure=entry.CommandType==CommandType.StoredProcedure;

					obj= db.ExecScalar(entry.CommandText);
					
			return obj;
		}

		/// <summary>
		/// Call the execScalar function to execute the SQL entry
		/// </summary>
		/// <param name="entryName">SQL entryname</param>
		/// <returns>result object</returns>
		public  object execScalar(string entryName)
		{
			return execScalar(entryName,null);
		}

		/// <summary>
		/// Implement IDisposable
		/// </summary>
		public  void Dispose()
		{
			// Disposing an uncommitted transaction rolls it back. The operator's own reference to
			// it is cleared by Close.
			if(tran!=null)
			{
				tran.Dispose();
				tran = null;
			}
			// Has no effect if a reader was opened with CloseConnection.
			db.Close();
		}
	}
}
