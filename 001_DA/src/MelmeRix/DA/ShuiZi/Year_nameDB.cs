/*
 * Returns what the parameterless Year_nameSelect command yields, loaded by Fill into a new
 * DataSet; the connection is opened only for the call and closed before returning.
 */
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.Data.ShuiZi;

namespace MelmeRix.DA.ShuiZi
{
    /// <summary>
    /// 数据库连接
    /// </summary>
    public class Year_nameDB : ShuiZiDABase
    {
        public Year_nameDB()
        {
        }

        /// <summary>
        /// 查询数据，返回对象
        /// </summary>
        /// <returns></returns>
        public System.Data.DataSet Select()
        {
            commandAdp.SelectCommand = GetCommand("Year_nameSelect");  //得到查询命令行
            con.Open();
            // The returned rows come from Fill below, not from this call.
            commandAdp.SelectCommand.ExecuteNonQuery();//执行命令
            DataSet resultDataSet = new DataSet();   //定义返回数据集对象
            commandAdp.Fill(resultDataSet);  //得到结果数据集
            con.Close();
            return resultDataSet;  //返回结果
        }
    }
}
