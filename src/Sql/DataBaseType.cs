namespace Grove.Sql
{
	/// <summary>
	/// The ADO.NET data providers that DbOperatorFactory can create
	/// </summary>
	public enum DataBaseType
	{
		SqlClient,
		OleDb,
		Odbc
	}
}
