using System;
using System.Collections;
using System.Data;

namespace Grove.Sql
{
	/// <summary>
	/// abstract factory impliment interface Grove.Sql.IDbParameterCache
	/// </summary>
	internal abstract class DbParameterCacheFactory : IDbParameterCache
	{
		/// <summary>
		/// A single process-wide cache is shared by every instance. It is keyed by provider plus
		/// command text for SQL, and by connection string plus name for stored procedures. Callers
		/// get copies of the cached parameters, never the cached objects.
		/// </summary>
		static Hashtable cache = Hashtable.Synchronized(new Hashtable());
		
		protected DbParameterCacheFactory() {}

		/// <summary>
		/// Abstract method build SqlParameter array from DbCommand text 
		/// </summary>
		/// <param name="commandText">
		/// SQL command text
		/// </param>
		/// <returns>Array of IDbDataParameter</returns>
		protected abstract ArrayList GetSqlParameters(string commandText);

		/// <summary>
		/// Abstract method build SqlParameter array from Database Stored Procedure 
		/// </summary>
		/// <param name="spName">
		/// Database's stored procedure name
		/// </param>
		/// <returns>Array of IDbDataParameter</returns>
		protected abstract ArrayList GetSpParameters(string spName,string connectionString);

		/// <summary>
		/// Create concrete DbParameterCache instance 
		/// </summary>
		/// <param name="DBType">Database Type</param>
		/// <returns>instance of DbParameterCache</returns>
		public static IDbParameterCache GetDbParameterCache(DataBaseType DBType)
		{
			IDbParameterCache db=null;
			// Returns null for any other type, and callers would then fail on first use.
			switch(DBType)
			{
				case DataBaseType.SqlClient :
					db=new SqlDbParameterCache();
					break;
				case DataBaseType.OleDb :
					db=new OleDbParameterCache();
					break;
				case DataBaseType.Odbc :
					db=new OdbcParameterCache();
					break;	
			}
			return db;
		}

		/// <summary>
		/// Returns one sql parameter list.
		/// </summary>
		/// <param name="commandText">SQL command text</param>
		/// <param name="values">the substitute values sequence</param>
		/// <returns>Return ArrayList</returns>
		public ArrayList GetParameters(string commandText, object[] values)
		{
			ArrayList  p;
			string hashKey=GetType().Name + ":" + commandText;		
			if(cache.ContainsKey(hashKey))
				p=(ArrayList)((ArrayList)cache[hashKey]).Clone();
			else
			{
				p=GetSqlParameters(commandText);
				cache[hashKey]=p.Clone();
			}
			
			// values must have exactly one entry per placeholder found, in textual order; a null
			// values array throws here.
			if (p.Count!=values.Length)  
				throw ExceptionManager.DbParameterCache_ParameterValuesOutOfRange("Parameter count does not match Parameter Value count.");

			for(int i=0 ; i<p.Count; i++)
			{
				// Nulls are written back into the caller's array as DBNull.
				if(values[i]==null)
					values[i] = DBNull.Value;
				p[i]=((ICloneable)p[i]).Clone();
				((IDataParameter)p[i]).Value=values[i];
			}
			return p;
		}

		/// <summary>
		/// Returns one stored procedure parameter list.
		/// </summary>
		/// <param name="spName">Database's stored procedure nam</param>
		/// <param name="values">the substitute values sequence</param>
		/// <param name="connectionString">connection string</param>
		/// <returns>Return ArrayList</returns>
		public ArrayList GetParameters(string spName, object[] values,string connectionString)
		{
			ArrayList  p;
			// The connection string is part of the key, so the same procedure on different
			// databases is cached separately.
			string hashKey=connectionString + ":" + spName;
			if(cache.ContainsKey(hashKey))
				p=(ArrayList)((ArrayList)cache[hashKey]).Clone();
			else
			{
				p=GetSpParameters(spName,connectionString);
				cache[hashKey]=p.Clone();
			}
			
			if (p.Count!=values.Length) 
				throw ExceptionManager.DbParameterCache_ParameterValuesOutOfRange("Parameter count does not match Parameter Value count.");

			for(int i=0 ; i<p.Count; i++)
			{
				if(values[i]==null)
					values[i] = DBNull.Value;
				p[i]=((ICloneable)p[i]).Clone();
				((IDataParameter)p[i]).Value=values[i];
			}
			return p;
		}

		/// <summary>
		/// Returns one stored procedure parameter list.
		/// </summary>
		/// <param name="paramNames">stored procedure name list</param>
		/// <param name="values">the substitute values sequence</param>
		/// <returns></returns>
		public ArrayList GetParameters(string[] paramNames, object[] values)
		{
			ArrayList ar=new ArrayList();
			// Names and values are paired by index, and the lengths must match.
			if (paramNames.Length!=values.Length)  
				throw ExceptionManager.DbParameterCache_ParameterValuesOutOfRange("Parameter count does not match Parameter Value count.");
				
			for(int i=0; i<paramNames.Length; i++)
			{
				if (values[i] == null)
					values[i] = DBNull.Value;
					ar.Add(NewDataParameter(paramNames[i],values[i]));
			}
			return ar;			
		}
		
		/// <summary>
		/// Return new IDbDataParameter object .
		/// </summary>
		/// <param name="paramName">The name of IDbDataParameter</param>
		/// <param name="value">The value of IDbDataParameter</param>
		/// <returns>object of IDbDataParameter implementation</returns>
		protected abstract IDataParameter NewDataParameter(string paramName,object value);
	}

}
