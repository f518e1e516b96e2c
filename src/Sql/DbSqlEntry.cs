using System.Collections;
using System.Data;

namespace Grove.Sql
{
	/// <summary>
	/// Represent the name and value parameters of the SQL command text or stored procedure 
	/// </summary>
	public class DbSqlEntry 
	{
		private string _name;
		private string _commandText;
		private System.Data.CommandType _commandType;
		private ArrayList _parameters;
		
		protected DbSqlEntry(){}

		/// <summary>
		/// Resets name and text to empty and parameters to null before the calling constructor
		/// fills them in.
		/// </summary>
		protected DbSqlEntry(System.Data.CommandType  commandType)
		{
			Initialize(commandType);
		}

		/// <summary>
		/// Initializes a new instance of the 
		/// Grove.Sql.DbSqlEntry class with the specified name and command text.
		/// </summary>
		/// <param name="entryName">SQL entry name</param>
		/// <param name="commandText">SQL command text</param>
		public DbSqlEntry(string entryName,string commandText) : this(System.Data.CommandType.Text)
		{
			_name=entryName;
			_commandText=commandText;
		}

		/// <summary>
		/// Initializes a new instance of the 
		/// Grove.Sql.DbSqlEntry class with the specified name and command type.
		/// </summary>
		/// <param name="entryName">SQL entry name</param>
		/// <param name="commandType">SqlCommandType</param>
		protected DbSqlEntry(string entryName ,System.Data.CommandType commandType) : this(commandType)
		{
			_name=entryName;
		}

		/// <summary>
		/// Initializes a new instance of the 
		/// Grove.Sql.DbSqlEntry class with the specified name , 
		/// storedprocedure name and parameter array list.
		/// </summary>
		/// <param name="entryName">SQL entry name</param>
		/// <param name="spName">stored procedure name</param>
		/// <param name="parameters">
		/// the System.Collections.ArrayList instance save the stored procedure 
		/// parameters information
		/// </param>
		public DbSqlEntry(string entryName ,string spName,ArrayList parameters) 
			: this(System.Data.CommandType.StoredProcedure)
		{
			_name=entryName;
			_commandText=spName;
			_parameters=parameters;
		}

		/// <summary>
		/// Initializes a new instance of the 
		/// Grove.Sql.DbSqlEntry class with the specified name,
		///  command text and command type.
		/// </summary>
		/// <param name="entryName">SQL entry name</param>
		/// <param name="commandText">SQL command text</param>
		/// <param name="commandType">SqlCommandType</param>
		public DbSqlEntry(string entryName,string commandText,System.Data.CommandType commandType)
		{
			_name=entryName;
			_commandText=commandText;
			_commandType=commandType;
		}
		
		private void Initialize(System.Data.CommandType commandType)
		{
			_name="";
			_commandText="";
			_commandType=commandType;
			_parameters=null;
		}

		/// <summary>
		/// Get and set the name of SQL entry command
		/// </summary>
		public string Name 
		{
			get 
			{ 
				return _name; 
			}
			set
			{
				_name=value;
			}
		}

		/// <summary>
		/// Get and set the command text
		/// </summary>
		public string CommandText 
		{
			get 
			{ 
				return _commandText;
			}
			set
			{
				_commandText=value;
			}
		}

		/// <summary>
		/// Get or set the type of command stored in the instance
		/// </summary>
		public System.Data.CommandType CommandType 
		{
			get
			{
				return _commandType;
			}
			set
			{
				_commandType=value;
			}

		}

		/// <summary>
		/// Get or set the array of parameters of the command stored in the instance
		/// </summary>
		public ArrayList Parameters 
		{
			get 
			{
				return _parameters;
			}
			set
			{
				_parameters=value;
			}
		}
	}
}
