/*
 * Loads the full result of the province_bSelect command into a new DataSet. The inherited
 * connection is opened for the call and closed before returning.
 */
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.BLL;

namespace MelmeRix.DA.ShuiZi
{
	/// <summary>
	/// Summary description for Province_bDB.
	/// </summary>
	public class Province_bDB:ShuiZiDABase
	{
		public Province_bDB()
		{
		}

		public DataSet select()
		{
			commandAdp.SelectCommand = GetCommand("province_bSelect");
			con.Open();
			commandAdp.SelectCommand.ExecuteNonQuery();
			DataSet result= new DataSet();
			commandAdp.Fill(result);
			con.Close();
			return result;
		}
	}
}
