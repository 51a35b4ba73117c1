/*
 * Looks up cities for one province: it binds the province to the City_bSelectByProvince_c command,
 * opens the shared connection, loads the command's result into a new DataSet and closes the
 * connection before returning it.
 */
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.Data.ShuiZi;

namespace MelmeRix.DA.ShuiZi
{
    /// <summary>
    /// 数据库连接
    /// </summary>
    public class City_bDB : ShuiZiDABase
    {
        public City_bDB()
        {
        }

        /// <summary>
        /// 根据省份查询城市
        /// </summary>
        /// <param name="province_c">省份</param>
        /// <returns></returns>
        public DataSet SelectByProvince_c(string province_c)
        {
            commandAdp.SelectCommand = GetCommand("City_bSelectByProvince_c");//得到查询命令行

            con.Open();

            // At most 50 characters of province_c are sent to the command.
            SqlParameter prmProvince_c = new SqlParameter("@province_c",SqlDbType.VarChar,50);
            prmProvince_c.Value=province_c;
            commandAdp.SelectCommand.Parameters.Add(prmProvince_c);

            commandAdp.SelectCommand.ExecuteNonQuery();//执行命令
            DataSet resultDataSet = new DataSet();   //定义返回数据集对象
            // The returned rows come from Fill, not from the ExecuteNonQuery above.
            commandAdp.Fill(resultDataSet);  //得到结果数据集
            con.Close();
            return resultDataSet;  //返回结果
        }
    }
}
