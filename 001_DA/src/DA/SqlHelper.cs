using System.Collections;
using System.Collections.Generic;
using SQLServerDAL;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;

namespace DA
{
    #region 类的声明
    public class SqlHelper
    {
        #region 类的初始化
        public SqlHelper() { }
        /// <summary>
        /// A single shared instance that callers use to reach the instance query methods.
        /// </summary>
        public static SqlHelper db = new SqlHelper();
        #endregion
        /// <summary>
        /// Holds the connection string from which ExecFill and ExecAddU each open their own
        /// connection per call, read from ConnectionStrings["conn"],
        /// while the instance methods read AppSettings["ConnStr"], so the two groups can reach
        /// different databases.
        /// </summary>
        private static readonly SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["conn"].ToString());
        #region 利用一个静态变量obj初始化类对象
        /// <summary>
        /// 获取当前实例
        /// </summary>
        private static SqlHelper GetDB
        {
            get
            {
                return db;
            }
        }
        #endregion
        #region 配置Command
        /// <summary>
        /// 配置command命令
        /// </summary>
        /// <param name="manager">类型SqlManger，该类为SQLServerDAL类中定义的类型，该类中含有sql语句，类型，参数等字段，用于构建SqlCommand容器
        /// </param>
        /// <param name="con">传入数据库的链接，将SqlManager类中获取的字段传入Command容器中</param>
        /// <returns>将类型SqlManager类型转化为SqlCommand容器对象，并返回。Command文本语句主要包括命令类型，命令文本，以及命令参数</returns>
        private static SqlCommand GetCommand(SqlManager manager, SqlConnection con)
        {
            SqlCommand command = new SqlCommand(manager.CommonText, con);  ///新建Command的对象 并且获取传入参数的SqlManger类型的文本字段，存储在container容器对象，并返回。
            command.CommandType = manager.Commondtype;                ////构建Command的类型，因为该类型Command的对象要去调用构造函数，获取参数
            // A SqlParameter can sit in only one command's collection, so running the same
            // SqlManager through here a second time makes Add throw.
            foreach (SqlParameter parm in manager)
            {
                command.Parameters.Add(parm);           ////Command的参数中添加构造参数，构造参数为Command中的参数类的类型
            }
            return command;
        }
        #endregion

        ////这两个方法的目的是为了让窗体对象都能够访问到数据库
        #region 查询
        /// <summary>
        /// 执行sql语句，并且返回结果
        /// </summary>
        /// <param name="sql">需要执行的sql语句</param>
        /// <returns></returns>
        public IList Querry(string sql)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["ConnStr"]))
            {
                using (SqlDataAdapter dap = new SqlDataAdapter(sql, connection))
                {
                    using (DataSet ds = new DataSet())
                    {
                        dap.Fill(ds);
                        // If the SQL returns no result set, Tables[0] throws. The view is still
                        // usable after the DataSet is disposed.
                        return ds.Tables[0].DefaultView;
                    }
                }
            }
        }
        /// <summary>
        /// 执行sql语句
        /// </summary>
        /// <param name="sql">需要执行的sql语句</param>
        /// <returns></returns>
        public DataTable DTQuerry(string sql)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["ConnStr"]))
            {
                using (SqlDataAdapter dap = new SqlDataAdapter(sql, connection))
                {
                    using (DataSet ds = new DataSet())
                    {
                        dap.Fill(ds);
                        // The table is returned after the DataSet's using block ends; its rows
                        // stay readable.
                        return ds.Tables[0];
                    }
                }
            }
        }
        #endregion
        #region 增加修改
        /// <summary>
        /// 执行sql语句，并且返回结果
        /// </summary>
        /// <param name="sql">需要执行的sql语句</param>
        /// <returns></returns>
        public bool Addupdate(string sql)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["ConnStr"]))
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    // Open is outside the try, so a connection failure is thrown to the caller
                    // rather than returned as false.
                    connection.Open();
                    try
                    {
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                    catch {  return false; }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }
        #endregion
        #region 执行添加删除
        /// <summary>
        /// 执行查询命令，返回数据表
        /// </summary>
        /// <param name="manger">类型SqlManger，该类为SQLServerDAL类中定义的类型，该类中含有sql语句，类型，参数等字段，用于构建SqlCommand容器\
        /// 该容器主要存储读取的数据
        /// </param>
        /// <returns></returns>
        public static DataTable ExecFill(SqlManager manger)
        {
            SqlConnection connection = new SqlConnection(SqlHelper.connection.ConnectionString);
            using (SqlDataAdapter sda = new SqlDataAdapter())
            {
                sda.SelectCommand = GetCommand(manger, connection);    ////配置SqlDataAdapter类的对象，利用已经配置好的SqlCommand类型
                using (DataTable dt = new DataTable())
                {
                    // Fill opens the connection if it is closed and closes it again
                    // afterwards, so no Open call is needed here.
                    sda.Fill(dt);
                    return dt;
                }
            }
        }
        /// <summary>
        /// 执行添加，修改命令 即执行数据的写入
        /// </summary>
        /// <param name="manager">类型SqlManger，该类为SQLServerDAL类中定义的类型，该类中含有sql语句，类型，参数等字段，用于构建SqlCommand容器
        /// </param>
        public static int ExecAddU(SqlManager manager)
        {
            SqlConnection connection = new SqlConnection(SqlHelper.connection.ConnectionString);
            SqlCommand cmd = GetCommand(manager, connection);
            try
            {
                // If Open throws, the catch below turns that into 0.
                connection.Open();
                return cmd.ExecuteNonQuery();
            }
            catch
            {
                // A failure returns 0, the same value as a statement that matched no rows.
                return 0;
            }
            finally
            {
                connection.Close();
            }
        }
        #endregion
    }
    #endregion
}
