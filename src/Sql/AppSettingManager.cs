using System;
using System.Configuration;

namespace Grove.Sql
{
	/// <summary>
	/// Reads the application's appSettings
	/// </summary>
	public class AppSettingManager
	{
		private AppSettingManager() {}

		/// <summary>
		/// Returns the setting of the given key, or null when it is missing
		/// </summary>
		public static string getAppSetting(string key)
		{
			return ConfigurationManager.AppSettings[key];
		}

		/// <summary>
		/// Get the "DBConnString" setting
		/// </summary>
		public static string DBConnString
		{
			get
			{
				return getAppSetting("DBConnString");
			}
		}

		/// <summary>
		/// Get the "DBType" setting parsed by name
		/// </summary>
		public static DataBaseType DBType
		{
			get
			{
				return (DataBaseType)Enum.Parse(typeof(DataBaseType),getAppSetting("DBType"));
			}
		}
	}
}
