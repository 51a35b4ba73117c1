using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace DA
{
    #region Config App Class
    /// <summary>
    /// 进行系统配置的设置类,该类是一个隔离类，所有和配置文件的交互都需要通过这个类得以实现。
	/// 
	/// The XML database connection schema file is ".\conf\DatabaseInfo.xml"
	/// The DAL xml configuration file is "SysConfig.xml".
    /// </summary>
	public partial class AppConfig 
    {
		#region Inner Class

		/// <summary>
		/// Get all config parameter , specify DAL XML configuration path.
		/// </summary>
		internal class AppConfigInfo
		{
			private string configPath;

			private AppConfigInfo()
			{}

			public AppConfigInfo(string parPath)
			{
				this.configPath = parPath;
			}
			
			/// <summary>
			/// Get all configutarion parameter from SysConfig.xml.
			/// </summary>
			/// <returns>a kind of configuration information class</returns>
			public IAppConfigSetter getConfigInfo()
			{
				XmlDocument	document = new XmlDocument();
				// With no resolver, external DTDs and entities in the config file are not fetched.
				document.XmlResolver = null;
				document.Load(configPath + CONFIGXML_FILE_NAME);

				// Create Data Source Info
				return createDbConfigInfo(document);
			}

			// Create DBConfigInfo Class with current document
			private IAppConfigSetter createDbConfigInfo(XmlDocument document)
			{
				// The file must have a root element named Configs; otherwise the cast result is
				// null and the next line throws.
				XmlElement nodeDsTemp = (XmlElement)document.SelectSingleNode("/Configs");
				string xmlDefinitionPath = nodeDsTemp.GetAttribute("XMLDefinitionPath");
				return new DBConfigInfo(xmlDefinitionPath,configPath);
			}
		}

		internal class DBConfigInfo:IAppConfigSetter
		{
			//Data source config path
			private string xmlDefinitionPath;
			//Data connection xml path
			private string configPath;
			//Max pooled connection count
			private static int m_nConnMax = -1;
			
			public DBConfigInfo(string parXmlDefinitionPath,string parConfigPath)
			{
				this.xmlDefinitionPath = parXmlDefinitionPath;
				this.configPath = parConfigPath;
			}

			/// <summary>
			/// Get the XML database connection schema path defined in SysConfig.xml.
			/// </summary>
			/// <returns>The path of DatabaseInfo.xml</returns>
			public string GetXMLDefinitionPath()
			{
				return xmlDefinitionPath;
			}

			/// <summary>
			/// Get the database connection string defined in DatabaseInfo.xml.
			/// </summary>
			/// <returns>Database connection string</returns>
			public string GetDBConnectionString()
			{
				// The XML file is reread on every call, so edits to the file take effect without a
				// restart.
				ConnectionSetting connSetting = new ConnectionSetting(configPath + xmlDefinitionPath);
				return connSetting.DatabaseConnectionString;
			}

			/// <summary>
			/// Get the max connection number.
			/// </summary>
			/// <returns></returns>
			public int GetPooledConnectionCount()
			{	
				// Cached after the first read, so later edits to PoolMax are ignored.
				if (m_nConnMax < 0)
				{
					ConnectionSetting connSetting = new ConnectionSetting(configPath + xmlDefinitionPath);
					m_nConnMax = connSetting.PoolConnectionCount;
				}				
				return m_nConnMax;
			}

			/// <summary>
			/// Get the database connection type defined in DatabaseInfo.xml.
			/// </summary>
			/// <returns>database type</returns>
			public string GetDBConnectionType()
			{
				ConnectionSetting connSetting = new ConnectionSetting(configPath + xmlDefinitionPath);
				return connSetting.DatabaseConnectionType;
			}

			#region Inner Class

			private class ConnectionSetting
			{
				private string databaseConnectionType;
				private string connectionString;
				private int    poolCount = 5;

				public ConnectionSetting(string dbConnectionPath)
				{
					loadSettingInfo(dbConnectionPath);
				}

				/// <summary>
				/// Load the XML document to a instance
				/// </summary>
				private void loadSettingInfo(string path)
				{
					XmlDocument	document = new XmlDocument();
					document.XmlResolver = null;
					document.Load(path);

					// The file must have DatabaseInfo/Default; otherwise defaultNode is null and
					// the next line throws.
					XmlElement defaultNode = (XmlElement)document.SelectSingleNode("/DatabaseInfo/Default");
					databaseConnectionType = defaultNode.GetAttribute("DBType");
					connectionString	   = defaultNode.GetAttribute("ConnectionString");
					// A missing PoolMax attribute yields "" and throws FormatException;
					// Convert.ToInt32 accepts only a null string as 0.
					poolCount			   = Convert.ToInt32(defaultNode.GetAttribute("PoolMax"));
				}

				/// <summary>
				/// Get connection string
				/// </summary>
				public string DatabaseConnectionString 
				{
					get 
					{
						if(connectionString==null || connectionString=="")
						{
							throw new Exception("Connection String is null!");
						}

						return connectionString;
					}
				}

				/// <summary>
				/// Get database connection type
				/// </summary>
				public string DatabaseConnectionType 
				{
					get 
					{
						if(databaseConnectionType==null || databaseConnectionType=="")
						{
							throw new Exception("Database Connection Type is null!");
						}

						return databaseConnectionType;
					}
				}

				/// <summary>
				/// Get connection pool count
				/// </summary>
				public int PoolConnectionCount 
				{
					get 
					{
						return poolCount;
					}
				}
				
			}

			#endregion
		}

		#endregion
				
        #region 字段相关
        /// <summary>
        /// 配置文件名称，缺省为SysConfig.xml
        /// </summary>
	    private static string CONFIGXML_FILE_NAME = "SysConfig.xml";
        
		#endregion 

        #region 静态字段
		
		private static string configDir;

        /// <summary>
        /// 环境对象，传递给该类的各种参数存储在该变量中
        /// </summary>
		private static IAppConfigSetter appConfigSetter;

		/// <summary>
		/// 所使用的配置文件类型, true为XML， false为Registry File
		/// </summary>
        public static bool bUseXMLFile = false;

        /// <summary>
        /// Sql Connection Pool
        /// </summary>
        public static SqlConnectionPool sqlPool = null;

        #endregion 

        #region 处理方法
        /// <summary>
        /// AppConfg类构造函数，由于其方法均为静态方法，所以构造函数为私有的.
        /// </summary>
		private AppConfig()
		{}

		static AppConfig()
		{
			// The config folder defaults to the program's base folder, which ends with a separator;
			// any failure here surfaces as a TypeInitializationException on first use of AppConfig.
			configDir = AppDomain.CurrentDomain.BaseDirectory;

			//Requires initialization
			init(configDir);
		}

		/// <summary>
		/// 从指定目录下的配置文件初始化数据源参数。
		/// </summary>
		private static void init(string configPath)
		{
			appConfigSetter = new AppConfig.AppConfigInfo(configPath).getConfigInfo();
			SetAppConfig(appConfigSetter);
		}

		/// <summary>
		/// Reloads the settings from SysConfig.xml in another folder (the path must end with a
		/// separator).
		/// </summary>
		public static void InitConfigPath(string parConfigPath)
		{
			//Requires initialization
			init(parConfigPath);
		}

        #endregion

    }
}
#endregion
