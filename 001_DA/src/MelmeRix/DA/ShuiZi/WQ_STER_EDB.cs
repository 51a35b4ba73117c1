/*
 * Stores and reads station evaluation records keyed by station code (STCD) and evaluation element
 * (EVT). It uses commands set on the inherited adapter. Insert and update copy fields of a
 * WQ_STER_EData into typed parameters, open the connection, run the command and return the
 * affected-row count after closing the connection. The lookup by STCD and EVT returns an open
 * reader that keeps the connection open until the caller closes it. Update binds fewer fields than
 * insert.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.BLL;

using MelmeRix.Common.Data.ShuiZi;

namespace MelmeRix.DA.ShuiZi
{
	/// <summary>
	/// Summary description for WQ_STER_EDB.
	/// </summary>
	public class WQ_STER_EDB:ShuiZiDABase
	{
		public WQ_STER_EDB()
		{
		}

		public int  insert(WQ_STER_EData wq_ster_eData)
		{
			commandAdp.InsertCommand = GetCommand("WQ_STER_EInsert");
			// STCD is Char(8) here but VarChar(50) in selectByStcdAndEvt. A longer code is
			// therefore cut to 8 characters on write, while the lookup accepts up to 50.
			SqlParameter param_STCD                    = commandAdp.InsertCommand.Parameters.Add( "@STCD", SqlDbType.Char, 8);
			param_STCD.Value                           = wq_ster_eData.STCD;
			SqlParameter param_EVT                     = commandAdp.InsertCommand.Parameters.Add( "@EVT", SqlDbType.VarChar, 50);
			param_EVT.Value                            = wq_ster_eData.EVT;
			// EVMTD is fixed at two characters and WQC, further down, at one. Longer values are
			// truncated to those lengths.
			SqlParameter param_EVMTD                   = commandAdp.InsertCommand.Parameters.Add( "@EVMTD", SqlDbType.Char, 2);
			param_EVMTD.Value                          = wq_ster_eData.EVMTD;
			SqlParameter param_EVP                     = commandAdp.InsertCommand.Parameters.Add("@EVP", SqlDbType.VarChar, 50);
			param_EVP.Value                            = wq_ster_eData.EVP;
			SqlParameter param_AVGZ                    = commandAdp.InsertCommand.Parameters.Add("@AVGZ", SqlDbType.VarChar, 50);
			param_AVGZ.Value                           = wq_ster_eData.AVGZ;
			SqlParameter param_AVGQ                    = commandAdp.InsertCommand.Parameters.Add("@AVGQ", SqlDbType.VarChar, 50);
			param_AVGQ.Value                           = wq_ster_eData.AVGQ;
			SqlParameter param_WQC                     = commandAdp.InsertCommand.Parameters.Add("@WQC", SqlDbType.Char, 1);
			param_WQC.Value                            = wq_ster_eData.WQC;
			// ZYCBXM is a fixed-length Char(255), so a shorter value arrives padded with spaces to
			// 255 characters.
			SqlParameter param_ZYCBXM                  = commandAdp.InsertCommand.Parameters.Add("@ZYCBXM", SqlDbType.Char, 255);
			param_ZYCBXM.Value                         = wq_ster_eData.ZYCBXM;
			con.Open();
			int rst=commandAdp.InsertCommand.ExecuteNonQuery();
			con.Close();
			return rst;
		}
		
		public int  update(WQ_STER_EData wq_ster_eData)
		{
			// Binds six of insert's eight values: STCD, EVT, AVGZ, AVGQ, WQC and ZYCBXM. EVMTD and
			// EVP are not sent, so this method cannot pass new values for them.
			commandAdp.UpdateCommand = GetCommand("WQ_STER_EUpdate");
			SqlParameter param_STCD                    = commandAdp.UpdateCommand.Parameters.Add( "@STCD", SqlDbType.Char, 8);
			param_STCD.Value                           = wq_ster_eData.STCD;
			SqlParameter param_EVT                     = commandAdp.UpdateCommand.Parameters.Add( "@EVT", SqlDbType.VarChar, 50);
			param_EVT.Value                            = wq_ster_eData.EVT;
			SqlParameter param_AVGZ                    = commandAdp.UpdateCommand.Parameters.Add("@AVGZ", SqlDbType.VarChar, 50);
			param_AVGZ.Value                           = wq_ster_eData.AVGZ;
			SqlParameter param_AVGQ                    = commandAdp.UpdateCommand.Parameters.Add("@AVGQ", SqlDbType.VarChar, 50);
			param_AVGQ.Value                           = wq_ster_eData.AVGQ;
			SqlParameter param_WQC                     = commandAdp.UpdateCommand.Parameters.Add("@WQC", SqlDbType.Char, 1);
			param_WQC.Value                            = wq_ster_eData.WQC;
			SqlParameter param_ZYCBXM                  = commandAdp.UpdateCommand.Parameters.Add("@ZYCBXM", SqlDbType.Char, 255);
			param_ZYCBXM.Value                         = wq_ster_eData.ZYCBXM;
			con.Open();
			// The result is the number of rows changed, which can be 0.
			int rst=commandAdp.UpdateCommand.ExecuteNonQuery();
			con.Close();
			return rst;
		}

		/// <summary>
		/// 通过站码和评价要素查询
		/// </summary>
		/// <param name="stcd"></param>
		/// <param name="evt"></param>
		/// <returns></returns>
		public  SqlDataReader selectByStcdAndEvt(string stcd,string evt)
		{
			commandAdp.SelectCommand = GetCommand("WQ_STER_ESelectByStcdAndEvt");
			// Both keys are bound as VarChar(50).
			SqlParameter param_stcd = new SqlParameter("@stcd",SqlDbType.VarChar,50);
			param_stcd.Value = stcd;
			commandAdp.SelectCommand.Parameters.Add(param_stcd);
			SqlParameter param_evt = new SqlParameter("@evt",SqlDbType.VarChar,50);
			param_evt.Value=evt;
			commandAdp.SelectCommand.Parameters.Add(param_evt);
			con.Open();
			// The caller must close the returned reader, because that is what closes the
			// connection.
			SqlDataReader result= commandAdp.SelectCommand.ExecuteReader( CommandBehavior.CloseConnection);
			return result;
		}

	}
}
