/*
 * Reads water-quality element rows through three named commands: an unfiltered one, and two that
 * take itabb together with either zdbz or wqgrd. Every method returns an open SqlDataReader
 * created with CloseConnection. The inherited connection therefore stays open until the caller
 * closes that reader. Each call replaces the adapter's SelectCommand.
 */
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.BLL;

namespace MelmeRix.DA.ShuiZi
{
	/// <summary>
	/// Summary description for WQ_EVGR_EDB.
	/// </summary>
	public class WQ_EVGR_EDB : ShuiZiDABase
	{
		public WQ_EVGR_EDB()
		{

		}

        public SqlDataReader select()
        {
            // Nothing is bound here. The caller must close the reader so that the connection is
            // released.
            commandAdp.SelectCommand = GetCommand("WQ_EVGR_ESelect");
            con.Open();
            SqlDataReader result = commandAdp.SelectCommand.ExecuteReader(CommandBehavior.CloseConnection);
            return result;
        }



        /// <summary>
        /// 通过itabb和zdbz统一标志查询水质要素信息表
        /// </summary>
        /// <returns>SqlDataReader</returns>
        public SqlDataReader selectByItabbAndZdbz(string itabb, string zdbz)
        {
            // Both filters are bound as VarChar(50), and a longer value is truncated to 50
            // characters before the lookup.
            commandAdp.SelectCommand = GetCommand("WQ_EVGR_ESelectByItabbAndZdbz");
            SqlParameter param_Itabb = new SqlParameter("@itabb", SqlDbType.VarChar, 50);
            param_Itabb.Value = itabb;
            commandAdp.SelectCommand.Parameters.Add(param_Itabb);
            SqlParameter param_Zdbz = new SqlParameter("@zdbz", SqlDbType.VarChar, 50);
            param_Zdbz.Value = zdbz;
            commandAdp.SelectCommand.Parameters.Add(param_Zdbz);
            con.Open();
            SqlDataReader result = commandAdp.SelectCommand.ExecuteReader(CommandBehavior.CloseConnection);
            return result;
        }

        /// <summary>
        /// 通过itabb和wqgrd主要评价指标标识查询水质要素信息表
        /// </summary>
        /// <returns>SqlDataReader</returns>
        public SqlDataReader selectByItabbAndWqgrd(string itabb, string wqgrd)
        {
            // Same pattern as the zdbz lookup, with the second filter bound as @wqgrd instead of
            // @zdbz.
            commandAdp.SelectCommand = GetCommand("WQ_EVGR_ESelectByItabbAndWqgrd");
            SqlParameter param_Itabb = new SqlParameter("@itabb", SqlDbType.VarChar, 50);
            param_Itabb.Value = itabb;
            commandAdp.SelectCommand.Parameters.Add(param_Itabb);
            SqlParameter param_Wqgrd = new SqlParameter("@wqgrd", SqlDbType.VarChar, 50);
            param_Wqgrd.Value = wqgrd;
            commandAdp.SelectCommand.Parameters.Add(param_Wqgrd);
            con.Open();
            SqlDataReader result = commandAdp.SelectCommand.ExecuteReader(CommandBehavior.CloseConnection);
            return result;
        }


	}
}
