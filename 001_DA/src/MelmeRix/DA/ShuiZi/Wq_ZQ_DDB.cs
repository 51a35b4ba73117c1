/*
 * Maintains and queries the water-level and flow rows of a station, identified by station code
 * plus the GETM value. update and delete bind those fields, open the shared connection, execute
 * and close it. Two selects return an open SqlDataReader that closes the connection when the
 * caller closes it. SelectMonthByStcdAndGETM instead reads the rows itself and reduces each GETM
 * to its month number.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.Data.ShuiZi;

namespace MelmeRix.DA.ShuiZi
{
    /// <summary>
    /// 数据库连接
    /// </summary>
    public class Wq_ZQ_DDB : ShuiZiDABase
    {
        public Wq_ZQ_DDB()
        {
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="wq_zq_dData">您要更新的水位流量数据</param>
        /// <returns></returns>
        public int update(WQ_ZQ_DData wq_zq_dData)
        {
            commandAdp.UpdateCommand = GetCommand("WQ_ZQ_DUpdate");
            // STCD goes as Char(8) here, while the selects send it as VarChar(50).
            SqlParameter prmSTCD = commandAdp.UpdateCommand.Parameters.Add("@STCD",SqlDbType.Char,8);
            prmSTCD.Value=wq_zq_dData.STCD;
            SqlParameter prmGETM = commandAdp.UpdateCommand.Parameters.Add("@GETM",SqlDbType.VarChar,50);
            prmGETM.Value=wq_zq_dData.GETM;
            // Z, Q and S are sent as text of up to 50 characters, not as numbers.
            SqlParameter prmZ = commandAdp.UpdateCommand.Parameters.Add("@Z",SqlDbType.VarChar,50);
            prmZ.Value=wq_zq_dData.Z;
            SqlParameter prmQ = commandAdp.UpdateCommand.Parameters.Add("@Q",SqlDbType.VarChar,50);
            prmQ.Value=wq_zq_dData.Q;
            SqlParameter prmS = commandAdp.UpdateCommand.Parameters.Add("@S",SqlDbType.VarChar,50);
            prmS.Value=wq_zq_dData.S;

            con.Open();

            // rst is the affected-row count, or -1 when the command reports none.
            int rst = commandAdp.UpdateCommand.ExecuteNonQuery();
            con.Close();
            return rst;
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="wq_zq_dData">您要删除的水位流量数据</param>
        /// <returns></returns>
        public int delete(WQ_ZQ_DData wq_zq_dData)
        {
            commandAdp.DeleteCommand = GetCommand("WQ_ZQ_DDelete");
            // delete needs only STCD and GETM from the data object; its other fields are ignored.
            SqlParameter prmSTCD = commandAdp.DeleteCommand.Parameters.Add("@STCD",SqlDbType.Char,8);
            prmSTCD.Value=wq_zq_dData.STCD;
            SqlParameter prmGETM = commandAdp.DeleteCommand.Parameters.Add("@GETM",SqlDbType.VarChar,50);
            prmGETM.Value=wq_zq_dData.GETM;

            con.Open();
            int rst = commandAdp.DeleteCommand.ExecuteNonQuery();

            con.Close();

            return rst;
        }

        /// <summary>
        /// 根据站码查询水文站的水位流量表
        /// </summary>
        /// <param name="stcd">站码</param>
        /// <returns></returns>
        public SqlDataReader SelectByStcdAndGETM(string stcd,string getm)
        {
            // SelectMonthByStcdAndGETM runs this same command name and reads its getm column.
            commandAdp.SelectCommand = GetCommand("WQ_ZQ_DSelectByStcdAndGETM");//得到查询命令行

            SqlParameter prmSTCD = new SqlParameter("@stcd",SqlDbType.VarChar,50);
            prmSTCD.Value=stcd;
            commandAdp.SelectCommand.Parameters.Add(prmSTCD);
            SqlParameter prmGETM = new SqlParameter("@getm",SqlDbType.VarChar,50);
            prmGETM.Value=getm;
            commandAdp.SelectCommand.Parameters.Add(prmGETM);

            con.Open();

            // The caller must close rst to release con.
            SqlDataReader rst = commandAdp.SelectCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);  //返回阅读器对象,连同数据库一起关闭
            return  rst;
        }

        /// <summary>
        /// 根据站码查询水文站的水位流量表
        /// </summary>
        /// <param name="stcd">站码</param>
        /// <returns></returns>
        public SqlDataReader SelectZQByStcdAndGETM(string stcd,string getm)
        {
            // Same parameters as SelectByStcdAndGETM but a different command,
            // WQ_ZQ_DSelectZQByStcdAndGETM.
            commandAdp.SelectCommand = GetCommand("WQ_ZQ_DSelectZQByStcdAndGETM");//得到查询命令行

            SqlParameter prmSTCD = new SqlParameter("@stcd",SqlDbType.VarChar,50);
            prmSTCD.Value=stcd;
            commandAdp.SelectCommand.Parameters.Add(prmSTCD);
            SqlParameter prmGETM = new SqlParameter("@getm",SqlDbType.VarChar,50);
            prmGETM.Value=getm;
            commandAdp.SelectCommand.Parameters.Add(prmGETM);

            con.Open();

            SqlDataReader rst = commandAdp.SelectCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);  //返回阅读器对象,连同数据库一起关闭
            return  rst;
        }

        /// <summary>
        /// 根据站码查询水文站的水位流量中GETM有记录月的值
        /// </summary>
        /// <param name="stcd">站码</param>
        /// <returns></returns>
        public string[] SelectMonthByStcdAndGETM(string stcd, string getm)
        {
            commandAdp.SelectCommand = GetCommand("WQ_ZQ_DSelectByStcdAndGETM");//得到查询命令行

            SqlParameter prmSTCD = new SqlParameter("@stcd", SqlDbType.VarChar, 50);
            prmSTCD.Value = stcd;
            commandAdp.SelectCommand.Parameters.Add(prmSTCD);
            SqlParameter prmGETM = new SqlParameter("@getm", SqlDbType.VarChar, 50);
            prmGETM.Value = getm;
            commandAdp.SelectCommand.Parameters.Add(prmGETM);

            con.Open();

            SqlDataReader rst = commandAdp.SelectCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);  //返回阅读器对象,连同数据库一起关闭

            // Months are collected in reader order with no de-duplication, so two rows in the same
            // month both add that month.
            System.Collections.Generic.List<String> str=new System.Collections.Generic.List<String>();
            // With no rows the loop is skipped and an empty array is returned.
            if (rst.HasRows)
            {
                while (rst.Read())
                {
                    // Each getm is trimmed and parsed with DateTime.Parse under the current
                    // culture; a value in March yields "3". A DBNull getm turns into an empty
                    // string, which Parse rejects with a FormatException.
                    str.Add(System.DateTime.Parse(rst["getm"].ToString().Trim()).Month.ToString());
                }
            }
            // Closing the reader also closes con because of CloseConnection.
            rst.Close();
            return str.ToArray();
        }
    }
}
