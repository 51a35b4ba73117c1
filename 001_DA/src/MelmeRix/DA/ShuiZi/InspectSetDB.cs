/*
 * Stores and reads InspectSet rows keyed by station code. insert opens the shared connection, runs
 * inspectSetInsert and closes the connection again, returning the row count from ExecuteNonQuery.
 * The two select methods instead hand back an open SqlDataReader created with
 * CommandBehavior.CloseConnection. The connection therefore stays open until the caller closes
 * that reader.
 */
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.Data.ShuiZi;

namespace MelmeRix.DA.ShuiZi
{
    /// <summary>
    /// 数据库连接
    /// </summary>
    public class InspectSetDB : ShuiZiDABase
    {
        public InspectSetDB()
        {
        }

        /// <summary>
        /// 增加数据
        /// </summary>
        /// <param name="inspectSetData">您要插入的数据</param>
        /// <returns></returns>
        public int insert(InspectSetData inspectSetData)
        {
            commandAdp.InsertCommand = GetCommand("inspectSetInsert");
            // stcd is declared VarChar(8) here but VarChar(50) in the lookups below, so at most 8
            // characters of it are sent on insert.
            SqlParameter prmstcd = commandAdp.InsertCommand.Parameters.Add("@stcd",SqlDbType.VarChar,8);
            prmstcd.Value=inspectSetData.stcd;
            // InspectSetCode allows up to 1000 characters on insert, while
            // selectByStcdAndInspectSetCode sends at most 50.
            SqlParameter prmInspectSetCode = commandAdp.InsertCommand.Parameters.Add("@InspectSetCode",SqlDbType.VarChar,1000);
            prmInspectSetCode.Value=inspectSetData.InspectSetCode;

            con.Open();

            // rst is the count ExecuteNonQuery reports, or -1 when the command reports no row
            // count.
            int rst = commandAdp.InsertCommand.ExecuteNonQuery();
            con.Close();
            return rst;
        }

        /// <summary>
        /// 根据站码查询InspectSet
        /// </summary>
        /// <param name="stcd">站码</param>
        /// <returns></returns>
        public SqlDataReader selectByStcd(string stcd)
        {
            commandAdp.SelectCommand = GetCommand("InspectSetSelectByStcd");//得到查询命令行

            SqlParameter prmstcd = new SqlParameter("@stcd", SqlDbType.VarChar, 50);
            prmstcd.Value = stcd;
            commandAdp.SelectCommand.Parameters.Add(prmstcd);

            con.Open();

            SqlDataReader rst = commandAdp.SelectCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);  //返回阅读器对象,连同数据库一起关闭
            return rst;
        }

        /// <summary>
        /// 根据站码和InspectSetCode查询InspectSet
        /// </summary>
        /// <param name="stcd">站码</param>
        /// <param name="inspectSetCode">InspectSetCode</param>
        /// <returns></returns>
        public SqlDataReader selectByStcdAndInspectSetCode(string stcd, string inspectSetCode)
        {
            commandAdp.SelectCommand = GetCommand("InspectSetSelectByStcdAndInspectSetCode");//得到查询命令行

            SqlParameter prmstcd = new SqlParameter("@stcd", SqlDbType.VarChar, 50);
            prmstcd.Value = stcd;
            commandAdp.SelectCommand.Parameters.Add(prmstcd);
            // The name here is lower-case @inspectSetCode, unlike the insert's @InspectSetCode.
            SqlParameter prmInspectSetCode = new SqlParameter("@inspectSetCode",SqlDbType.VarChar, 50);
            prmInspectSetCode.Value = inspectSetCode;
            commandAdp.SelectCommand.Parameters.Add(prmInspectSetCode);

            con.Open();

            // The caller owns rst and must close it to release con.
            SqlDataReader rst = commandAdp.SelectCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);  //返回阅读器对象,连同数据库一起关闭
            return rst;
        }
    }
}
