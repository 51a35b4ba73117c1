/*
 * Inserts one Sttype_bData record through the Sttype_bInsert command. Its seven fields are copied
 * into typed, size-limited parameters on the inherited adapter. The method opens the inherited
 * connection, runs the command and closes the connection again. It returns the affected-row count,
 * which is 1 for one inserted row or -1 if the command reports no count.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.BLL;

using MelmeRix.Common.Data.ShuiZi;

namespace MelmeRix.DA.ShuiZi
{
	/// <summary>
	/// Summary description for Sttype_bDB.
	/// </summary>
	public class Sttype_bDB:ShuiZiDABase
	{
		public Sttype_bDB()
		{
		}

		public int  insert(Sttype_bData sttype_bData)
		{
			commandAdp.InsertCommand = GetCommand("Sttype_bInsert");
			// part and part1 are single-character Char parameters, so only the first character of
			// a longer value is sent.
			SqlParameter param_part                    = commandAdp.InsertCommand.Parameters.Add( "@part", SqlDbType.Char, 1);
			param_part.Value                           = sttype_bData.part;
			SqlParameter param_part1                   = commandAdp.InsertCommand.Parameters.Add( "@part1", SqlDbType.Char, 1);
			param_part1.Value                          = sttype_bData.part1;
			SqlParameter param_opman                   = commandAdp.InsertCommand.Parameters.Add( "@opman", SqlDbType.VarChar, 10);
			param_opman.Value                          = sttype_bData.opman;
			SqlParameter param_sdate                   = commandAdp.InsertCommand.Parameters.Add("@sdate", SqlDbType.VarChar, 50);
			param_sdate.Value                          = sttype_bData.sdate;
			// stcd is limited to 8 characters and opman to 10. Longer strings are truncated before
			// sending, for example a 10-character code becomes its first 8.
			SqlParameter param_stcd                    = commandAdp.InsertCommand.Parameters.Add("@stcd", SqlDbType.VarChar, 8);
			param_stcd.Value                           = sttype_bData.stcd;
			SqlParameter param_sttype                  = commandAdp.InsertCommand.Parameters.Add("@sttype", SqlDbType.VarChar, 10);
			param_sttype.Value                         = sttype_bData.sttype;
			SqlParameter param_stdate                  = commandAdp.InsertCommand.Parameters.Add("@stdate", SqlDbType.VarChar, 50);
			param_stdate.Value                         = sttype_bData.stdate;
			con.Open();
			int rst=commandAdp.InsertCommand.ExecuteNonQuery();
			con.Close();
			return rst;
		}
	}
}
