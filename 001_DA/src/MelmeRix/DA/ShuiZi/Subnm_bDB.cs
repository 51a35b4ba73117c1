/*
 * Returns, as a DataSet, the rows of the Subnm_bBSelectByBnnm command for one bnnm value bound as
 * VarChar(50). The inherited connection is opened for the call and closed afterwards.
 */
using System.Data.SqlClient;
using System.Data;
using MelmeRix.Common.BLL;

namespace MelmeRix.DA.ShuiZi
{
	/// <summary>
	/// Summary description for Subnm_bDB.
	/// </summary>
	public class Subnm_bDB:ShuiZiDABase
	{
		public Subnm_bDB()
		{
		}

		public DataSet SelectByBnnm(string bnnm)
		{
			commandAdp.SelectCommand = GetCommand("Subnm_bBSelectByBnnm");
			con.Open();
			SqlParameter param_ben = new SqlParameter("@bnnm",SqlDbType.VarChar,50);
			param_ben.Value = bnnm;
			commandAdp.SelectCommand.Parameters.Add(param_ben);
			// Fill leaves an already open connection open, so the Close below releases it.
			commandAdp.SelectCommand.ExecuteNonQuery();
			DataSet result= new DataSet();
			commandAdp.Fill(result);
			con.Close();
			return result;
		}
	}
}
