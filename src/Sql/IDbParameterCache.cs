using System.Collections;

namespace Grove.Sql
{
	/// <summary>
	/// Builds the parameter list of a command text or stored procedure
	/// </summary>
	public interface IDbParameterCache
	{
		ArrayList GetParameters(string commandText, object[] values);
		ArrayList GetParameters(string spName, object[] values,string connectionString);
		ArrayList GetParameters(string[] paramNames, object[] values);
	}
}
