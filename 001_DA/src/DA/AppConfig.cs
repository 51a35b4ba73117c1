/*
 * Keeps the process-wide database settings in static fields, which DBOperator reads when it picks
 * and pools operators. Both SetAppConfig overloads overwrite all four values together, either from
 * an IAppConfigSetter or from an explicit connection string and type. Until one of them runs, the
 * connection string is empty, the pool size is 0 and the type is "SQL SERVER".
 */
namespace DA
{
 public sealed partial class AppConfig
 {
  private static string m_XMLDefinitionPath = "";
  private static string m_DBConnectionString = "";
  private static int m_PooledConnectionCount = 0;
  private static string m_DBConnectionType = "SQL SERVER";

  public static string XMLDefinitionPath
  {
   get
   {
    return m_XMLDefinitionPath;
   }
  }
  
  public static string DBConnectionString
  {
   get
   {
    return m_DBConnectionString;
   }
  }
  
  public static int PooledConnectionCount
  {
   get
   {
    return m_PooledConnectionCount;
   }
  }
  
  public static string DBConnectionType
  {
   get
   {
    return m_DBConnectionType;
   }
  }
  
  public static void SetAppConfig(IAppConfigSetter setter)
  {
   m_XMLDefinitionPath = setter.GetXMLDefinitionPath();
   m_DBConnectionString = setter.GetDBConnectionString();
   m_PooledConnectionCount = setter.GetPooledConnectionCount();
   m_DBConnectionType = setter.GetDBConnectionType();
  }

  /// <summary>
  /// This overload clears the definition path and fixes the pool size at 4 whatever the caller
  /// needs.
  /// </summary>
  public static void SetAppConfig(string sConnection,string sDbType)
  {
   m_XMLDefinitionPath = "";
   m_DBConnectionString = sConnection;
   m_PooledConnectionCount = 4; //默认4个连接数
   m_DBConnectionType = sDbType;
  }
 }
}
