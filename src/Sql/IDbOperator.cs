/*
 * Contract for running SQL through one data provider. The operator holds the connection string,
 * the provider type, the stored-procedure flag and a parameter list that AddParameter fills and
 * ClearParameters empties.
 */
using System;
using System.Collections;
using System.Data;

namespace Grove.Sql
{
	/// <summary>
	/// Runs SQL commands through one data provider connection
	/// </summary>
	public interface IDbOperator : IDisposable
	{
		DataBaseType DBType{get;set;}
		string ConnectionString{get;set;}
		bool IsStoredProcedure{get;set;}
		ArrayList Parameters{get;set;}

		IDbTransaction BeginTranscation();
		IDbTransaction BeginTranscation(IsolationLevel il);
		IDataParameter GetParameter(string paramName);
		void AddParameter(IDataParameter param);
		void ClearParameters();
		void Close();

		int ExecDataSet(string cmdText,EntityData entity,string tableName);
		int ExecDataSet(string cmdText,EntityData entity);
		/// <summary>
		/// startRecord is zero-based and maxRecord is a row count; in the tests, 1 and 2 return C2
		/// and C3 and a result of 2.
		/// </summary>
		int ExecDataSet(string cmdText,EntityData entity,int startRecord,int maxRecord,string tableName);
		int ExecDataSet(string cmdText,EntityData entity,int startRecord,int maxRecord);
		int ExecNonQuery(string cmdText);
		object ExecScalar(string cmdText);
		IDataReader ExecDataReader(string cmdText, CommandBehavior behavior);
		IDataReader ExecDataReader(string cmdText);
	}
}
