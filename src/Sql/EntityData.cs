using System.Data;

namespace Grove.Sql
{
	/// <summary>
	/// DataSet that the operators fill; CurrentTable is the table last added
	/// </summary>
	public class EntityData : DataSet
	{
		/// <summary>
		/// Get the last table of Tables, or null when there is none
		/// </summary>
		public DataTable CurrentTable
		{
			get
			{
				if(Tables.Count==0)
					return null;
				return Tables[Tables.Count-1];
			}
		}
	}
}
