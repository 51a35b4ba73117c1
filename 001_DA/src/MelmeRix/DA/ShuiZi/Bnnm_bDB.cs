/*
 * Reads the whole result of the Bnnm_bSelect command into a new DataSet. It opens the inherited
 * connection around the fill and closes it again.
 */
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.BLL;

namespace MelmeRix.DA.ShuiZi
{
	/// <summary>
	/// Summary description for Bnnm_bDB.
	/// </summary>
	public class Bnnm_bDB:ShuiZiDABase
	{
		public Bnnm_bDB()
		{
		}

		public DataSet select()
		{
			// Fill leaves an already open connection open, so the explicit Close below is what
			// releases it.
			commandAdp.SelectCommand = GetCommand("Bnnm_bSelect");
			con.Open();
			commandAdp.SelectCommand.ExecuteNonQuery();
			DataSet result= new DataSet();
			commandAdp.Fill(result);
			con.Close();
			return result;
		}
	}
}
