/*
 * Returns, as a DataSet, the rows of the Rvnm_bSelectByBnnm command for one bnnm value bound as
 * VarChar(50). The inherited connection is opened for the call and closed afterwards.
 */
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.BLL;

namespace MelmeRix.DA.ShuiZi
{
	/// <summary>
	/// Summary description for Rvnm_bDB.
	/// </summary>
	public class Rvnm_bDB:ShuiZiDABase
	{
		public Rvnm_bDB()
		{
		}

		public DataSet SelectByBnnm(string bnnm)
		{
			commandAdp.SelectCommand = GetCommand("Rvnm_bSelectByBnnm");
			con.Open();
			SqlParameter param_ben = new SqlParameter("@bnnm",SqlDbType.VarChar,50);
			param_ben.Value = bnnm;
			commandAdp.SelectCommand.Parameters.Add(param_ben);
			// Fill does not close a connection that was already open, so the Close below is
			// required.
			commandAdp.SelectCommand.ExecuteNonQuery();
			DataSet result= new DataSet();
			commandAdp.Fill(result);
			con.Close();
			return result;
		}
	}
}
