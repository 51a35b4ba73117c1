/*
 * Builds ADO.NET connection strings, either from appSettings entries or from values under a
 * caller-named subkey of HKEY_USERS. The instance methods implement IAppConfigSetter.
 * GetDBConnectionString reads the "DBConnType" setting through GetDBConnectionType and uses it to
 * choose the Oracle or the SQL Server builder. Each builder concatenates the UserName, Password,
 * ServerName and DataBaseName settings with fixed pooling options. The static GetReg* methods read
 * ServerIP, UserID, PWD and DbName registry values instead, and they turn any failure into a
 * DBException.
 */
using Microsoft.Win32;
using System.Configuration;
using System.Text;

namespace DA
{
    /// <summary>
    ///AppConfigSetter类的摘要说明。
    /// </summary>
    public class AppConfigSetter:IAppConfigSetter
    {
        public string GetDBConnectionString()
        {
            string strConnectType=GetDBConnectionType();
            string strConnection="";
            // Matching is exact and case-sensitive, so any other value, including a missing
            // setting (null), falls to default and returns an empty string without throwing.
            switch(strConnectType)
            {
                case "ORACLE8I":
                    strConnection=GetConfigOraConnStr();
                    break;
                case "SQL SERVER":
                    strConnection=GetConfigSqlConnStr();
                    break;
                default:
                    break;
            }
            return strConnection;
        }

        public string GetXMLDefinitionPath()
        {
            return ""; //目前不用，暂时留接口
        }

        public int GetPooledConnectionCount()
        {
            // If "CachedConn" is missing, int.Parse throws ArgumentNullException; if it is not an
            // integer, it throws FormatException. Either exception reaches the caller of
            // AppConfig.SetAppConfig.
            return int.Parse(ConfigurationSettings.AppSettings["CachedConn"]);
        }

        public string GetDBConnectionType()
        {
            return ConfigurationSettings.AppSettings["DBConnType"];
        }

        /// <summary>
        /// Oracle form: Server, uid and pwd, then pooling with 0 to 30 connections and Connection
        /// Lifetime=0, with no trailing semicolon.
        /// </summary>
        protected string GetConfigOraConnStr()
        {
            StringBuilder sb=new StringBuilder("");
            string sServerIP,sUserID,sUserPwd;

            sUserID=ConfigurationSettings.AppSettings["UserName"];
            sUserPwd=ConfigurationSettings.AppSettings["Password"];
            sServerIP=ConfigurationSettings.AppSettings["ServerName"];
            
            // A missing setting is concatenated as empty text, giving for example "Server=;", so
            // absent keys produce a malformed string rather than the DBException below.
            try
            {
                sb.Append("Server="+sServerIP+";");
                sb.Append("uid="+sUserID+";");
                sb.Append("pwd="+sUserPwd+";");
                sb.Append("Pooling=true;");
                sb.Append("Min Pool Size=0;");
                sb.Append("Max Pool Size=30;");
                sb.Append("Connection Lifetime=0");
            }
            catch
            {
                throw new DBException("请检查是否使用连接配置器正确的设置了数据连接！");
            }
            return sb.ToString();
        }

        //GetConfigSqlConnStr表示从Config格式化程序生成的配置文件属性解析而来
        protected string GetConfigSqlConnStr()
        {
            StringBuilder sb=new StringBuilder("");
            string sServerIP,sUserID,sUserPwd,sDbName;

            sUserID=ConfigurationSettings.AppSettings["UserName"];
            sUserPwd=ConfigurationSettings.AppSettings["Password"];
            sServerIP=ConfigurationSettings.AppSettings["ServerName"];
            sDbName=ConfigurationSettings.AppSettings["DataBaseName"];
            
            try
            {
                sb.Append("data source="+sServerIP+";");
                sb.Append("User ID="+sUserID+";");
                sb.Append("password="+sUserPwd+";");
                sb.Append("Initial Catalog="+sDbName+";");
                sb.Append("pooling=true; Max Pool Size=250;Min Pool Size=10;Connect Timeout=100");
            }
            catch
            {
                throw new DBException("请检查是否使用连接配置器正确的设置了数据连接！");
            }        
            return sb.ToString();
        }
		
  		/// <summary>
		/// 从客户端注册表中读出连接字符串
		/// </summary>
		/// <param name="sKey">注册表项目名称</param>
		/// <returns>Oracle客户端连接字符串</returns>
		public static string GetRegOraClientConnStr(string sKey)
		{
			StringBuilder sb=new StringBuilder("");
			RegistryKey rk;
			try
			{
				// OpenSubKey returns null when the subkey does not exist, so the following
				// GetValue throws and the catch reports a DBException. A value that is absent
				// concatenates as empty, and a value that is not a string fails the cast and also
				// ends as a DBException.
				rk=Registry.Users.OpenSubKey(sKey);
				sb.Append("Server="+(string)rk.GetValue("ServerIP")+";");
				sb.Append("uid="+(string)rk.GetValue("UserID")+";");
				sb.Append("pwd="+(string)rk.GetValue("PWD")+";");
				sb.Append("Pooling=true;");
				sb.Append("Min Pool Size=0;");
				sb.Append("Max Pool Size=30;");
				sb.Append("Connection Lifetime=0");
				rk.Close();
			}
			catch
			{
				throw new DBException("请检查是否使用连接配置器正确的设置了数据连接！");
			}
			return sb.ToString();
		}

		/// <summary>
		/// 从注册表中读出连接字符串
		/// </summary>
		/// <param name="sKey">注册表项目名称</param>
		/// <returns>Oracle OleDbConnection连接字符串</returns>
		public static string GetRegOleDbOraConnStr(string sKey)
		{
			StringBuilder sb=new StringBuilder("");
			RegistryKey rk;
			try
			{
				rk=Registry.Users.OpenSubKey(sKey);
                // This OLE DB variant names the MSDAORA provider and sets persist security info
                // instead of pooling options.
                sb.Append("Provider=MSDAORA;");
				sb.Append("data source="+(string)rk.GetValue("ServerIP")+";");
				sb.Append("User ID="+(string)rk.GetValue("UserID")+";");
				sb.Append("password="+(string)rk.GetValue("PWD")+";");
				sb.Append("persist security info=True");
				rk.Close();
			}
			catch
			{
				throw new DBException("请检查是否使用连接配置器正确的设置了数据连接！");
			}
			return sb.ToString();
		}

		/// <summary>
		/// 从注册表中读出连接字符串
		/// </summary>
		/// <param name="sKey">注册表项目名称</param>
		/// <returns>MS SQL Server连接字符串</returns>
		public static string GetRegSqlConnStr(string sKey)
		{
			StringBuilder sb=new StringBuilder("");
			RegistryKey rk;
			try
			{
				rk=Registry.Users.OpenSubKey(sKey);
				sb.Append("data source="+(string)rk.GetValue("ServerIP")+";");
				sb.Append("User ID="+(string)rk.GetValue("UserID")+";");
				sb.Append("password="+(string)rk.GetValue("PWD")+";");
				sb.Append("Initial Catalog="+(string)rk.GetValue("DbName")+";");
				sb.Append("pooling=true; Max Pool Size=250;Min Pool Size=10;Connect Timeout=100");
				rk.Close();
			}
			catch
			{
				throw new DBException("请检查是否使用连接配置器正确的设置了数据连接！");
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// 从客户端注册表中读出连接字符串
		/// </summary>
		/// <param name="sKey">注册表项目名称</param>
		/// <returns>Oracle客户端连接字符串</returns>
		public static string GetRegAdoOraConnStr(string sKey)
		{
			StringBuilder sb=new StringBuilder("");
			RegistryKey rk;
		
			try
			{
				rk=Registry.Users.OpenSubKey(sKey);
				// This variant uses ODBC driver syntax, and its last pair has no trailing
				// semicolon.
				sb.Append("driver={Microsoft ODBC for Oracle};");
				sb.Append("server="+(string)rk.GetValue("ServerIP")+";");
				sb.Append("UID="+(string)rk.GetValue("UserID")+";");
				sb.Append("PWD="+(string)rk.GetValue("PWD"));
			}
			catch
			{
				throw new DBException("请检查是否使用连接配置器正确的设置了数据连接！");
			}
			return sb.ToString();
		}

		/// <summary>
		/// 从注册表中读出连接字符串
		/// </summary>
		/// <param name="sKey">注册表项目名称</param>
		/// <returns>MS SQL Server ADO连接字符串</returns>
		public static string GetRegAdoSqlConnStr(string sKey)
		{
			StringBuilder sb=new StringBuilder("");
			RegistryKey rk;
		
			try
			{
				rk=Registry.Users.OpenSubKey(sKey);
                // This variant uses the SQLOLEDB provider with Connect Timeout=200 and sets no
                // pooling keys.
                sb.Append("Provider=SQLOLEDB;");
				sb.Append("data source="+(string)rk.GetValue("ServerIP")+";");
				sb.Append("User ID="+(string)rk.GetValue("UserID")+";");
				sb.Append("password="+(string)rk.GetValue("PWD")+";");
				sb.Append("Initial Catalog="+(string)rk.GetValue("DbName")+";");
				sb.Append("Connect Timeout=200");
			}
			catch
			{
				throw new DBException("请检查是否使用连接配置器正确的设置了数据连接！");
			}
			return sb.ToString();
		}
    }
}
