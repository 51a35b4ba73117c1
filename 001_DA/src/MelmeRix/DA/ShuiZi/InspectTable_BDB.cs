/*
 * Reads the whole result of the InspectTable_BSelect command into a new DataSet. It opens the
 * inherited connection before the fill and closes it afterwards.
 */
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.BLL;

namespace MelmeRix.DA.ShuiZi
{
	/// <summary>
	/// Summary description for InspectTable_BDB.
	/// </summary>
	public class InspectTable_BDB:ShuiZiDABase
	{
		public InspectTable_BDB()
		{
		}

		public DataSet select()
		{
			commandAdp.SelectCommand = GetCommand("InspectTable_BSelect");
			con.Open();
			commandAdp.SelectCommand.ExecuteNonQuery();
			DataSet result= new DataSet();
			commandAdp.Fill(result);
			con.Close();
			return result;
		}
	}
}
