/*
 * Inserts, updates, deletes and reads equipment checkup records keyed by an integer asset ID,
 * using the adapter, connection and GetCommand inherited from ShuiZiDABase. Each method first sets
 * one command slot on the shared adapter and binds typed parameters. The write methods then open
 * the connection, run the command, close it again and return the affected-row count. The read
 * method returns a live SqlDataReader, so its connection stays open after it returns. Insert and
 * update copy the same five fields of an EquipmentCheckupData in the same order.
 */
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.BLL;

using MelmeRix.Common.Data.ShuiZi;

namespace MelmeRix.DA.ShuiZi
{
	/// <summary>
	/// Summary description for EquipmentCheckupDB.
	/// </summary>
	public class EquipmentCheckupDB:ShuiZiDABase
	{
		public EquipmentCheckupDB()
		{
		}
		
		public int  insert(EquipmentCheckupData equipmentCheckupData)
		{
			commandAdp.InsertCommand = GetCommand("equipmentCheckupInsert");
			// The text values go out as VarChar(50). With an explicit Size, SqlClient truncates a
			// longer string, so a 60-character name is sent as its first 50 characters.
			SqlParameter param_assetsID = commandAdp.InsertCommand.Parameters.Add("@assetsID", SqlDbType.Int);
			param_assetsID.Value = equipmentCheckupData.assetsID;
			SqlParameter param_equipmentCheckupMan = commandAdp.InsertCommand.Parameters.Add("@equipmentCheckupMan", SqlDbType.VarChar,50);
			param_equipmentCheckupMan.Value = equipmentCheckupData.equipmentCheckupMan;
			SqlParameter param_equipmentCheckupUnit = commandAdp.InsertCommand.Parameters.Add("@equipmentCheckupUnit", SqlDbType.VarChar,50);
			param_equipmentCheckupUnit.Value = equipmentCheckupData.equipmentCheckupUnit;
			SqlParameter param_equipmentCheckupCycle = commandAdp.InsertCommand.Parameters.Add("@equipmentCheckupCycle", SqlDbType.VarChar,50);
			param_equipmentCheckupCycle.Value = equipmentCheckupData.equipmentCheckupCycle;
			SqlParameter param_equipmentCheckupDate = commandAdp.InsertCommand.Parameters.Add("@equipmentCheckupDate", SqlDbType.VarChar,50);
			param_equipmentCheckupDate.Value = equipmentCheckupData.equipmentCheckupDate;
			con.Open();
			// ExecuteNonQuery returns the number of rows affected, for example 1 after one
			// inserted row, or -1 when the command reports no count.
			int rst=commandAdp.InsertCommand.ExecuteNonQuery();
			con.Close();
			return rst;
		}

		public int  update(EquipmentCheckupData equipmentCheckupData)
		{
			// Binds the same five parameters as insert, with the same types and sizes. The result
			// is the count of rows the command changed and can be 0.
			commandAdp.UpdateCommand = GetCommand("equipmentCheckupUpdate");
			SqlParameter param_assetsID = commandAdp.UpdateCommand.Parameters.Add("@assetsID", SqlDbType.Int);
			param_assetsID.Value = equipmentCheckupData.assetsID;
			SqlParameter param_equipmentCheckupMan = commandAdp.UpdateCommand.Parameters.Add("@equipmentCheckupMan", SqlDbType.VarChar,50);
			param_equipmentCheckupMan.Value = equipmentCheckupData.equipmentCheckupMan;
			SqlParameter param_equipmentCheckupUnit = commandAdp.UpdateCommand.Parameters.Add("@equipmentCheckupUnit", SqlDbType.VarChar,50);
			param_equipmentCheckupUnit.Value = equipmentCheckupData.equipmentCheckupUnit;
			SqlParameter param_equipmentCheckupCycle = commandAdp.UpdateCommand.Parameters.Add("@equipmentCheckupCycle", SqlDbType.VarChar,50);
			param_equipmentCheckupCycle.Value = equipmentCheckupData.equipmentCheckupCycle;
			SqlParameter param_equipmentCheckupDate = commandAdp.UpdateCommand.Parameters.Add("@equipmentCheckupDate", SqlDbType.VarChar,50);
			param_equipmentCheckupDate.Value = equipmentCheckupData.equipmentCheckupDate;
			con.Open();
			int rst=commandAdp.UpdateCommand.ExecuteNonQuery();
			con.Close();
			return rst;
		}

		public int  delete(int assetsID)
		{
			// Only the asset ID is sent. The returned count covers every row the command removed
			// for that ID.
			commandAdp.DeleteCommand = GetCommand("equipmentCheckupDelete");
			SqlParameter param_assetsID = commandAdp.DeleteCommand.Parameters.Add("@assetsID", SqlDbType.Int);
			param_assetsID.Value = assetsID;
			con.Open();
			int rst=commandAdp.DeleteCommand.ExecuteNonQuery();
			con.Close();
			return rst;
		}
		
		public  SqlDataReader selectByAssetsID(int assetsID)
		{
			commandAdp.SelectCommand = GetCommand("equipmentCheckupSelectByAssetsID");
			SqlParameter param_assetsID = commandAdp.SelectCommand.Parameters.Add("@assetsID", SqlDbType.Int);
			param_assetsID.Value = assetsID;
			con.Open();
			// With CloseConnection, the connection is closed only when the caller closes the
			// returned reader. It is still open when this method returns, so the caller must close
			// the reader.
			SqlDataReader result= commandAdp.SelectCommand.ExecuteReader( CommandBehavior.CloseConnection);
			return result;
		}

	}
}
