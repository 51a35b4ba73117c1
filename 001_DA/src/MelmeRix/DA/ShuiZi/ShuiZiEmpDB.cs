/*
 * Maintains staff duty records through the mrDuty commands. insert, update and delete each bind
 * the fields of an EmpData or a record ID, open the shared connection, execute, close the
 * connection and return the reported row count. selectByID and selectByDepID return an open
 * SqlDataReader that owns the connection, so callers must close it when done. update differs from
 * insert only by also sending the record ID.
 */
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.Data.ShuiZi;

namespace MelmeRix.DA.ShuiZi
{
    /// <summary>
    /// 数据库连接
    /// </summary>
    public class ShuiZiEmpDB : ShuiZiDABase
    {
        public ShuiZiEmpDB()
        {
        }

        /// <summary>
        /// 增加人员
        /// </summary>
        /// <param name="empData">您要增加的人</param>
        /// <returns></returns>
        public int insert(EmpData empData)
        {
            commandAdp.InsertCommand = GetCommand("mrDutyInsert");
            // empID and depID go as Int; the four text fields are capped at 50 characters each.
            SqlParameter prmempID = commandAdp.InsertCommand.Parameters.Add("@empID",SqlDbType.Int);
            prmempID.Value=empData.empID;
            SqlParameter prmdepID = commandAdp.InsertCommand.Parameters.Add("@depID",SqlDbType.Int);
            prmdepID.Value=empData.depID;
            // A null text property leaves its parameter with no value; sending a database NULL
            // needs DBNull.Value instead.
            SqlParameter prmfcxm = commandAdp.InsertCommand.Parameters.Add("@fcxm",SqlDbType.VarChar,50);
            prmfcxm.Value=empData.fcxm;
            SqlParameter prmzynx = commandAdp.InsertCommand.Parameters.Add("@zynx",SqlDbType.VarChar,50);
            prmzynx.Value=empData.zynx;
            SqlParameter prmjcgw = commandAdp.InsertCommand.Parameters.Add("@jcgw",SqlDbType.VarChar,50);
            prmjcgw.Value=empData.jcgw;
            SqlParameter prmzcxm = commandAdp.InsertCommand.Parameters.Add("@zcxm",SqlDbType.VarChar,50);
            prmzcxm.Value=empData.zcxm;


            // Parameters are bound before the connection opens; only the execute step needs it
            // open.
            con.Open();
            int rst = commandAdp.InsertCommand.ExecuteNonQuery();
            con.Close();

            return rst;
        }

        /// <summary>
        /// 更新人员
        /// </summary>
        /// <param name="empData">您要更新的人</param>
        /// <returns></returns>
        public int update(EmpData empData)
        {
            commandAdp.UpdateCommand = GetCommand("mrDutyUpdate");
            // ID is sent in addition to every field insert sends; delete and selectByID take the
            // same ID.
            SqlParameter prmID = commandAdp.UpdateCommand.Parameters.Add("@ID",SqlDbType.Int);
            prmID.Value=empData.ID;
            SqlParameter prmempID = commandAdp.UpdateCommand.Parameters.Add("@empID",SqlDbType.Int);
            prmempID.Value=empData.empID;
            SqlParameter prmdepID = commandAdp.UpdateCommand.Parameters.Add("@depID",SqlDbType.Int);
            prmdepID.Value=empData.depID;
            SqlParameter prmfcxm = commandAdp.UpdateCommand.Parameters.Add("@fcxm",SqlDbType.VarChar,50);
            prmfcxm.Value=empData.fcxm;
            SqlParameter prmzynx = commandAdp.UpdateCommand.Parameters.Add("@zynx",SqlDbType.VarChar,50);
            prmzynx.Value=empData.zynx;
            SqlParameter prmjcgw = commandAdp.UpdateCommand.Parameters.Add("@jcgw",SqlDbType.VarChar,50);
            prmjcgw.Value=empData.jcgw;
            SqlParameter prmzcxm = commandAdp.UpdateCommand.Parameters.Add("@zcxm",SqlDbType.VarChar,50);
            prmzcxm.Value=empData.zcxm;

            con.Open();
            int rst = commandAdp.UpdateCommand.ExecuteNonQuery();
            con.Close();
            return rst;
        }

        /// <summary>
        /// 删除人
        /// </summary>
        /// <param name="ID">记录ID</param>
        /// <returns></returns>
        public int delete(int ID)
        {
            // Only the record ID is bound; rst is the affected-row count ExecuteNonQuery reports.
            commandAdp.DeleteCommand = GetCommand("mrDutyDelete");
            SqlParameter prmID = commandAdp.DeleteCommand.Parameters.Add("@ID",SqlDbType.Int);
            prmID.Value=ID;
            con.Open();
            int rst = commandAdp.DeleteCommand.ExecuteNonQuery();
            con.Close();
            return rst;
        }


        /// <summary>
        /// 根据ID查询，返回阅读器对象
        /// </summary>
        /// <param name="ID">记录ID</param>
        /// <returns></returns>
        public SqlDataReader selectByID(int ID)
        {
            commandAdp.SelectCommand = GetCommand("mrDutySelectByID");
            SqlParameter prmID = commandAdp.SelectCommand.Parameters.Add("@ID",SqlDbType.Int);
            prmID.Value=ID;
            con.Open();

            // CloseConnection ties con to the reader: closing the reader closes con, and until
            // then the connection stays open.
            SqlDataReader rst = commandAdp.SelectCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);  //返回阅读器对象,连同数据库一起关闭
            return  rst;
        }

        /// <summary>
        /// 根据部门ID查询，返回阅读器对象
        /// </summary>
        /// <param name="depID">部门ID</param>
        /// <returns></returns>
        public SqlDataReader selectByDepID(int depID)
        {
            // Looks up records by department ID with the same open-reader pattern as selectByID.
            commandAdp.SelectCommand = GetCommand("mrDutySelectByDepID");
            SqlParameter prmdepID = commandAdp.SelectCommand.Parameters.Add("@depID",SqlDbType.Int);
            prmdepID.Value=depID;
            con.Open();

            // The caller owns rst and must close it to release con.
            SqlDataReader rst = commandAdp.SelectCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);  //返回阅读器对象,连同数据库一起关闭
            return  rst;
        }
    }
}
