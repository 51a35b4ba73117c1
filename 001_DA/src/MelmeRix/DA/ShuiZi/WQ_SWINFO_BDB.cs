/*
 * Writes and reads hydrological station information rows. insert and update bind the same nine
 * fields of a WQ_SWINFO_BData, to WQ_SWINFO_BInsert and WQ_SWINFO_BUpdate respectively. Each then
 * opens the shared connection, executes, closes the connection and returns the reported row count.
 * SelectByStcd looks a station up by code and returns an open SqlDataReader that closes the
 * connection when the caller closes it.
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
    public class WQ_SWINFO_BDB : ShuiZiDABase
    {
        public WQ_SWINFO_BDB()
        {
        }
        
        /// <summary>
        /// 增加数据
        /// </summary>
        /// <param name="wq_stwinfo_bData">您要插入的水文信息</param>
        /// <returns></returns>
        public int insert(WQ_SWINFO_BData wq_stwinfo_bData)
        {
            commandAdp.InsertCommand = GetCommand("WQ_SWINFO_BInsert");
            // SWTP is a fixed Char(1), so only a single character is sent.
            SqlParameter prmSWTP = commandAdp.InsertCommand.Parameters.Add("@SWTP",SqlDbType.Char,1);
            prmSWTP.Value=wq_stwinfo_bData.SWTP;
            SqlParameter prmDSFR = commandAdp.InsertCommand.Parameters.Add("@DSFR",SqlDbType.VarChar,50);
            prmDSFR.Value=wq_stwinfo_bData.DSFR;
            // FD and STCD are capped at 8 characters, STFN at 9 and MNRC at 60; the other text
            // fields at 50.
            SqlParameter prmFD = commandAdp.InsertCommand.Parameters.Add("@FD",SqlDbType.VarChar,8);
            prmFD.Value=wq_stwinfo_bData.FD;
            SqlParameter prmEVLN = commandAdp.InsertCommand.Parameters.Add("@EVLN",SqlDbType.VarChar,50);
            prmEVLN.Value=wq_stwinfo_bData.EVLN;
            SqlParameter prmEVAR = commandAdp.InsertCommand.Parameters.Add("@EVAR",SqlDbType.VarChar,50);
            prmEVAR.Value=wq_stwinfo_bData.EVAR;
            SqlParameter prmEVCB = commandAdp.InsertCommand.Parameters.Add("@EVCB",SqlDbType.VarChar,50);
            prmEVCB.Value=wq_stwinfo_bData.EVCB;
            // STCD is the station code; SelectByStcd accepts up to 50 characters for it, more than
            // is sent here.
            SqlParameter prmSTCD = commandAdp.InsertCommand.Parameters.Add("@STCD",SqlDbType.VarChar,8);
            prmSTCD.Value=wq_stwinfo_bData.STCD;
            SqlParameter prmMNRC = commandAdp.InsertCommand.Parameters.Add("@MNRC", SqlDbType.VarChar, 60);
            prmMNRC.Value = wq_stwinfo_bData.MNRC;
            SqlParameter prmSTFN = commandAdp.InsertCommand.Parameters.Add("@STFN", SqlDbType.VarChar, 9);
            prmSTFN.Value = wq_stwinfo_bData.STFN;

            con.Open();

            // The connection is closed right after execution; rst holds the affected-row count, or
            // -1 when the command reports none.
            int rst = commandAdp.InsertCommand.ExecuteNonQuery();
            con.Close();
            return rst;
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="wq_stwinfo_bData">您要更新的水文信息</param>
        /// <returns></returns>
        public int update(WQ_SWINFO_BData wq_stwinfo_bData)
        {
            commandAdp.UpdateCommand = GetCommand("WQ_SWINFO_BUpdate");
            // update sends exactly the fields insert does, with no separate key parameter, so any
            // row selection in WQ_SWINFO_BUpdate can only rely on these values, such as STCD.
            SqlParameter prmSWTP = commandAdp.UpdateCommand.Parameters.Add("@SWTP",SqlDbType.Char,1);
            prmSWTP.Value=wq_stwinfo_bData.SWTP;
            SqlParameter prmDSFR = commandAdp.UpdateCommand.Parameters.Add("@DSFR",SqlDbType.VarChar,50);
            prmDSFR.Value=wq_stwinfo_bData.DSFR;
            SqlParameter prmFD = commandAdp.UpdateCommand.Parameters.Add("@FD",SqlDbType.VarChar,8);
            prmFD.Value=wq_stwinfo_bData.FD;
            SqlParameter prmEVLN = commandAdp.UpdateCommand.Parameters.Add("@EVLN",SqlDbType.VarChar,50);
            prmEVLN.Value=wq_stwinfo_bData.EVLN;
            SqlParameter prmEVAR = commandAdp.UpdateCommand.Parameters.Add("@EVAR",SqlDbType.VarChar,50);
            prmEVAR.Value=wq_stwinfo_bData.EVAR;
            SqlParameter prmEVCB = commandAdp.UpdateCommand.Parameters.Add("@EVCB",SqlDbType.VarChar,50);
            prmEVCB.Value=wq_stwinfo_bData.EVCB;
            SqlParameter prmSTCD = commandAdp.UpdateCommand.Parameters.Add("@STCD",SqlDbType.VarChar,8);
            prmSTCD.Value=wq_stwinfo_bData.STCD;
            SqlParameter prmMNRC = commandAdp.UpdateCommand.Parameters.Add("@MNRC", SqlDbType.VarChar, 60);
            prmMNRC.Value = wq_stwinfo_bData.MNRC;
            SqlParameter prmSTFN = commandAdp.UpdateCommand.Parameters.Add("@STFN", SqlDbType.VarChar, 9);
            prmSTFN.Value = wq_stwinfo_bData.STFN;
     
            con.Open();

            // rst is the count ExecuteNonQuery reports, or -1 when the command reports none.
            int rst = commandAdp.UpdateCommand.ExecuteNonQuery();
            con.Close();
            return rst;
        }

        /// <summary>
        /// 根据站码查询水文站
        /// </summary>
        /// <param name="stcd">站码</param>
        /// <returns></returns>
        public SqlDataReader SelectByStcd(string stcd)
        {
            commandAdp.SelectCommand = GetCommand("WQ_SWINFO_BSelectByStcd");//得到查询命令行

            // The variable is named prmSWTP but carries the station code as @stcd.
            SqlParameter prmSWTP = new SqlParameter("@stcd",SqlDbType.VarChar,50);
            prmSWTP.Value=stcd;
            commandAdp.SelectCommand.Parameters.Add(prmSWTP);

            con.Open();

            // The reader keeps con open; the caller must close it, which also closes the
            // connection.
            SqlDataReader rst = commandAdp.SelectCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);  //返回阅读器对象,连同数据库一起关闭
            return  rst;
        }
    }
}
