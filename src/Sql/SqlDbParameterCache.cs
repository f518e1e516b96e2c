using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace Grove.Sql
{
	/// <summary>
    /// summary description for SqlDbParameterCache
	/// </summary>
	internal class SqlDbParameterCache : DbParameterCacheFactory
	{
		public SqlDbParameterCache() {}

		protected override IDataParameter NewDataParameter(string paramName,object value)
		{	
			return new SqlParameter(paramName,value);
		}
		protected override ArrayList GetSqlParameters(string commandText)
		{
			ArrayList pa=new ArrayList();
			// The trailing space guarantees a terminator after a placeholder at the very end of
			// the text.
			commandText += " ";
				
			// Two characters or fewer hold no name; a lone "@" before the trailing space ends the
			// scan here.
			while(commandText.Length > 2)
			{	

				// Scans for each "@", then reads up to the next white space, comma, semicolon or
				// closing parenthesis. For example "where a=@x and b=@y" yields "@x" and "@y".
				// Repeated names produce repeated entries.
				int pos = commandText.IndexOf("@");
				if (pos > -1)
				{
					commandText = commandText.Substring(pos);
					// "@@" starts a server variable such as @@IDENTITY, not a parameter.
					if (commandText.StartsWith("@@"))
					{
						commandText = commandText.Substring(2);
						continue;
					}
					
					// Starting at 2 makes every name at least "@" plus one character.
					for (int i = 2; i < commandText.Length; i++)
					{
						if (char.IsWhiteSpace(commandText, i)
							|| commandText.Substring(i, 1) == "," 
							|| commandText.Substring(i, 1) == ";" 
							|| commandText.Substring(i, 1) == ")" 
							|| commandText.Substring(i, 1) ==  string.Empty)
						{
							SqlParameter parameter = new SqlParameter(commandText.Substring(0, i),DBNull.Value);
							parameter.Direction=ParameterDirection.Input;
							pa.Add(parameter);
							// Skips the terminator itself, so the scan continues just after it.
							commandText = commandText.Substring(i+1);	
							break;
						}
					}
				}
				else
				{
					break;
				}
			}
			return pa;
		}
		protected override ArrayList GetSpParameters(string spName,string connectionString)
		{
			using ( SqlConnection cn= new SqlConnection(connectionString) )
			{
				using (SqlCommand cmd=new SqlCommand(spName,cn) )
				{
					cn.Open();
					cmd.CommandType=CommandType.StoredProcedure;
					// This queries the server for the procedure's parameter list and needs an open
					// connection, hence the Open call above.
					SqlCommandBuilder.DeriveParameters(cmd);
					// Drops the leading return-value parameter, so the list lines up with the
					// caller's values.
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
