/*
 * Reads configured definition path, connection string, pool size and database type.
 */
namespace DA
{
	/// <summary>
	/// 该接口定义了获得数据库连接和连接池等配置参数的方法
	/// </summary>
	public interface IAppConfigSetter
	{
		string GetXMLDefinitionPath();
		string GetDBConnectionString();
		int GetPooledConnectionCount();
		string GetDBConnectionType();
	}
}
