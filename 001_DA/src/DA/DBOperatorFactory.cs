using System;

namespace DA
{
	/// <summary>
	/// DBOperatorFactory provides a static method to create a DBOperator for a certain database.
	/// </summary>
	public class DBOperatorFactory
	{
		#region 通用数据源的DBOperator创建方法
		/// <summary>
		/// 返回一个DBOperator对象. 通过XML连接配置文件类和指定的数据库类型自动生成.
		/// 这是最常规的创建DBOperator对象的方法.
		/// NOTE：该方式创建的DBOperator不需要设置连接池参数Pooled，但需要使用者自己关闭连接.
		/// </summary>
		public static DBOperator GetDbOperator()
		{
			// The match is exact and case-sensitive against the DBType attribute.
			switch(AppConfig.DBConnectionType)
			{
                case "SqlServer":
                case "SQL SERVER":
                    return new SqlDBOperator();
                case "OleDB":
                case "ORACLE8I": case "ACCESS":
                    return new OleDBOperator();

				default:
					throw new Exception("未知的数据类型!请检查'./conf/DatabaseConnection.xml'是否正确的定义数据库类型！");
			} //switch
		}

		/// <summary>
		/// 返回一个DBOperator对象. 通过连接池获取。
		/// NOTE：使用这种创建方式返回的DBOperator对象，不要调用DBOperator.Close() 方法.
		/// </summary>
        public static DBOperator GetDbOperatorFromPool()
        {
            // The pool always builds SqlDBOperator, so with the OleDB type this cast fails inside
            // dequeue.
            SqlConnectionPool pool = SqlConnectionPool.getPoolManager();
            return pool.dequeue();
		}
		#endregion
		
		#region 数组连接池相关
		/// <summary>
		/// Gets database information from Database Pool
		/// </summary>
		/// <returns></returns>
		public static string[] GetDBInfo()
		{
            return null;
		}

		/// <summary>
		/// Free one Free database information to pool
		/// </summary>
		/// <param name="DSPInfo"></param>
		public static void FreeDBInfo(string[] DSPInfo)
		{
			return;
		}

		#endregion
	}
}
