using System;
using System.Collections;
using System.Data;
using System.Web;

#region DbOperatorFactory
namespace Grove.Sql
{
	/// <summary>
	/// summary of DbOperatorFactory
	/// </summary>
	public abstract class DbOperatorFactory : IDbOperator
	{
		protected DbOperatorFactory(string connectionString) 
		{
			_connectionString = connectionString;
		}

		#region Use specified type Grove.Sql.IDbOperator interface data provider factory
		/// <summary>
		/// Falls back to connection-string sniffing for any type other than the three handled here.
		/// </summary>
		public static IDbOperator GetDbOperator(string connectionString,DataBaseType Type)
		{
			switch(Type)
			{
				case DataBaseType.SqlClient :
					return new SqlDbOperator(connectionString);
				case DataBaseType.OleDb :
					return new OleDbOperator(connectionString);
				case DataBaseType.Odbc :
					return new OdbcDbOperator(connectionString);
				default :
					return GetDbOperator(connectionString);
			}
		}

		/// <summary> 
		/// Default create based on construct fact or implement the Grove.Sql.IDbOperator interface data provider
		/// </summary>
		/// <param name="connectionString"> Construct connect char string</param>
		/// <returns> Return implement the IDbOperator  interface object </returns>
		public static IDbOperator GetDbOperator(string connectionString)
		{
			// The test is case-insensitive, and "provider=" is checked first, so a string holding
			// both "provider=" and "driver=" selects OLE DB.
			if(connectionString.ToLower().IndexOf("provider=") > -1)
				return new OleDbOperator(connectionString);
			else
			{
				// With no provider keyword, a "driver=" or "dsn=" entry means ODBC; anything else
				// is treated as a SQL Server connection string.
				if(connectionString.ToLower().IndexOf("driver=") > -1 || connectionString.ToLower().IndexOf("dsn=") > -1)
					return new OdbcDbOperator(connectionString);
				else
					return new SqlDbOperator(connectionString);
			}
				
		}
		
		/// <summary>
		/// Reads the connection string and type from application settings on every call; nothing is
		/// cached here.
		/// </summary>
		public static IDbOperator GetDbOperator()
		{
			return GetDbOperator(AppSettingManager.DBConnString,AppSettingManager.DBType);
		}
		#endregion
		
		protected abstract IDbConnection CreateConnection(); //Create a data connection
		protected abstract IDbCommand CreateCommand(string cmdText); //Create a data string
		
		/// <summary>
		/// Set only once the constructor runs; this initializer is replaced by the constructor
		/// argument.
		/// </summary>
		private string _connectionString="";
		private IDbConnection _connection = null; 
		protected IDbTransaction _tran = null; 
		private  DataBaseType  _DBType=DataBaseType.SqlClient;
		private ArrayList _parameters=new ArrayList();
		/// <summary>
		/// Cleared once a reader is opened with CloseConnection, after which Close and Dispose
		/// leave the connection alone, even on later calls.
		/// </summary>
		private bool  CanClose = true;
		/// <summary>
		/// Stays as set for every later command; EntityDbBase sets it from each entry's CommandType.
		/// </summary>
		private bool  _isStoredProcedure=false;

		/// <summary>
		/// Get and set the type of current interface data provider
		/// </summary>
		public DataBaseType DBType
		{
			get
			{
				return _DBType;
			}
			set
			{
				this._DBType = value;
			}
		}
		
		/// <summary>
		/// Get and set the string of connect
		/// </summary>
		public string ConnectionString
		{
			get 
			{ 
				return _connectionString;
			}
			set
			{
				_connectionString = value;
			}
		}
		
		/// <summary>
		/// Get and set the object stored procedure return value
		/// </summary>
		public bool IsStoredProcedure
		{
			get{return _isStoredProcedure;}
			set{_isStoredProcedure=value;}
		}
		
		/// <summary>
		/// return database connection instance
		/// </summary>
		protected IDbConnection Connection 
		{
			// The connection is created and opened on first use, so the first command, not the
			// constructor, pays the open cost and sees connection errors.
			get 
			{
				if(_connection == null) 
					_connection = CreateConnection();

				return _connection;
			}
		}

		/// <summary>
		/// Start one transaction for db
		/// </summary>
		/// <returns>System.Data.IDbTransaction</returns>
		public IDbTransaction BeginTranscation()
		{
			// Only one open transaction per instance; a second call returns the open one and
			// ignores any new isolation level. A finished one has no connection and is replaced.
			if(_tran == null || _tran.Connection == null)
				_tran = Connection.BeginTransaction();
			return _tran;
		}

		/// <summary>
		/// Start one transaction for db
		/// </summary>
		/// <param name="il">
		/// one of the IsolationLevel values
		/// </param>
		/// <returns>System.Data.IDbTransaction</returns>
		public IDbTransaction BeginTranscation(IsolationLevel il) 
		{
			// If a transaction is already open, the requested isolation level is not applied.
			if(_tran == null || _tran.Connection == null) 
				_tran = Connection.BeginTransaction(il);
			return _tran; 
		}

		/// <summary>
		/// Returns the System.Data.IDataParameter set in the instance
		/// of  IDbOperator interface 
		/// </summary>
		public ArrayList Parameters 
		{
			get 
			{
				return _parameters;
			}
			// The caller's list is kept by reference, so later changes to it show up in the next
			// command.
			set
			{
				_parameters = value;
			}
		}

		/// <summary>
		/// Get the System.Data.IDataParameter list parameter for instance
		/// </summary>
		/// <param name="paramName">param name</param>
		/// <returns>System.Data.IDataParameter</returns>
		public IDataParameter GetParameter(string paramName)
		{
			// Names are compared exactly, so case and a leading "@" must match; returns null when
			// there is no match.
			foreach(IDataParameter p in _parameters)
			{
				if (p.ParameterName == paramName)
					return p;
			}
			return null;
		}

		/// <summary>
		/// Add one parameter to the instance sepecified by DbCommand
		/// </summary>
		/// <param name="param">
		/// current univarsal interface IDbCommand 
		/// </param>
		public void AddParameter(IDataParameter param)
		{
			_parameters.Add(param);	
		}

		/// <summary>
		/// Clear the parameters list in instance
		/// </summary>
		public void ClearParameters()
		{
			_parameters.Clear();
		}

		/// <summary>
		/// Manual release the System.Data.IDbConnection resource 
		/// </summary>
		public  void Close()
		{
			// The transaction is disposed before the connection it belongs to. Both fields are
			// reset so that a later command opens a fresh connection.
			if (CanClose && _connection != null)
			{
				if(_tran != null) 
				{
					_tran.Dispose();
					_tran = null;
				}
				_connection.Dispose();
				_connection = null;
			}
		}
		
		/// <summary>
		/// Implement IDisposable of IDbOperator 
		/// </summary>
		public void Dispose()
		{
			Close();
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
		public abstract int ExecDataSet(string cmdText,EntityData entity,string tableName);


		/// <summary>
		/// With non query return value Instance of executive SQL sentence updated result set
		/// for specified connection of the Instance to read data
		/// </summary>
		/// <param name="cmdText">SQL command</param>
		/// <returns>datastream</returns>
		public int ExecDataSet(string cmdText,EntityData entity)
		{
			// A null table name makes the adapter use its default table mapping.
			return ExecDataSet(cmdText,entity,(string)null);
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
		public abstract int ExecDataSet(string cmdText,EntityData entity,int startRecord,int maxRecord,string tableName);

		/// <summary>
		/// With non query return value Instance of executive SQL sentence return changed result set
		/// </summary>
		/// <param name="cmdText">SQL command</param>
		/// <param name="startRecord">Start record</param>
		/// <param name="maxRecord">Top count</param>
		/// <param name="entity">
		/// Instance of field entity name
		/// </param>
		/// <returns>instance of DataSet</returns>
		public int ExecDataSet(string cmdText,EntityData entity,int startRecord,int maxRecord)
		{
			return ExecDataSet(cmdText,entity,startRecord, maxRecord, (string)null);
		}

		//Update output value to parameter
		private void UpdateOutputParameters(IDbCommand cmd)
		{
			// Copies output values back onto the caller's parameter objects, because the command
			// holds its own copies made by CreateCommand.
			foreach(IDataParameter param in Parameters)
			{
				if(param.Direction == ParameterDirection.Output || param.Direction == ParameterDirection.InputOutput)
					param.Value = ((IDataParameter)cmd.Parameters[param.ParameterName]).Value;
			}
		}

		/// <summary>
		/// With non query return value Instance of run SQL sentence updated result set
		/// </summary>
		/// <param name="cmdText">SQL command</param>
		/// <returns>Return effect line num of the operation</returns>
		public int ExecNonQuery(string cmdText)
		{
			// -1 is only a default and is never returned, since any failure rethrows.
			int res=-1;
			
			try 
			{
				IDbCommand cmd = CreateCommand(cmdText);
				res = cmd.ExecuteNonQuery();
				// Output values are copied back only when there are parameters. ExecScalar copies
				// them back every time.
				if(Parameters.Count>0)
					UpdateOutputParameters(cmd);
				return  res;
			
			} 
			catch(Exception exp) 
			{
				// Every failure is wrapped together with the command text, so callers see one
				// exception type.
				throw ExceptionManager.DbOperator_CannotAvailablyExecute(exp , cmdText);
			}
		}

		/// <summary>
		/// Returns the first row and the first line of value SQL sentence and run
		/// </summary>
		/// <param name="cmdText">SQL command</param>
		/// <returns>value</returns>
		public object ExecScalar(string cmdText)
		{
			object obj = null;
			try 
			{
				IDbCommand cmd = CreateCommand(cmdText);
				obj = cmd.ExecuteScalar();
				UpdateOutputParameters(cmd);
				return obj;
			} 
			catch(Exception exp) 
			{
				throw ExceptionManager.DbOperator_CannotAvailablyExecute(exp , cmdText);
			}
		}

		/// <summary>
		/// Return reader with specified SQL command and command return behavior
		/// </summary>
		/// <param name="cmdText">SQL command</param>
		/// <param name="behavior">
		/// Represents the one of the CommandBehavior values
		/// </param>
		/// <returns>instance of System.Data.IDataReader</returns>
		public IDataReader ExecDataReader(string cmdText, CommandBehavior behavior)
		{
			IDataReader reader = null; 
			try 
			{
				IDbCommand cmd = CreateCommand(cmdText);
				reader = cmd.ExecuteReader(behavior);
				// Only an exact CloseConnection value is detected; any combination of flags that
				// includes it leaves CanClose set.
				if(behavior == CommandBehavior.CloseConnection) 
                    this.CanClose = false;
				// The reader stays bound to the shared connection, so it must be closed before
				// another command runs on this instance.
				return reader;
			} 
			catch(Exception exp) 
			{
				throw ExceptionManager.DbOperator_CannotAvailablyExecute(exp , cmdText); 
			}
		}

		/// <summary>
		/// Return reader with specified SQL command 
		/// </summary>
		/// <param name="cmdText">SQL command</param>
		/// <returns>instance of System.Data.IDataReader</returns>
		public IDataReader ExecDataReader(string cmdText)
		{
			return ExecDataReader(cmdText,CommandBehavior.Default);
		}

	}
}
#endregion
