/*
 * Loads the full result of the Wq_ad_bSelect command into a new DataSet. The inherited connection
 * is opened around the fill and closed before returning.
 */
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.BLL;

namespace MelmeRix.DA.ShuiZi
{
	/// <summary>
	/// Summary description for Wq_ad_bDB.
	/// </summary>
	public class Wq_ad_bDB:ShuiZiDABase
	{
		public Wq_ad_bDB()
		{
		}

		public DataSet select()
		{
			commandAdp.SelectCommand = GetCommand("Wq_ad_bSelect");
			con.Open();
			commandAdp.SelectCommand.ExecuteNonQuery();
			DataSet result= new DataSet();
			commandAdp.Fill(result);
			con.Close();
			return result;
		}
	}
}
