/*
 * Maintains station records described by Wq_Stinfo_bData and looks stations up by msunit, by
 * msunit together with bnnm and subnm, or by station code. Insert and update bind the same sixteen
 * fields with the same types and sizes. Each opens the connection, runs its command, closes the
 * connection and returns the affected-row count. SelectByMsUnit fills and returns a DataSet with
 * the connection closed again. The other lookups return an open SqlDataReader, whose connection
 * closes only when the caller closes it. All methods share the inherited adapter and connection;
 * the base. and this. prefixes refer to the same inherited members.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.BLL;

using MelmeRix.Common.Data.ShuiZi;

namespace MelmeRix.DA.ShuiZi
{
	/// <summary>
	/// Summary description for Wq_Stinfo_bDB.
	/// </summary>
	public class Wq_stinfo_bDB:ShuiZiDABase
	{
		public Wq_stinfo_bDB()
		{
		}

		public int  insert(Wq_Stinfo_bData wq_Stinfo_bData)
		{
			commandAdp.InsertCommand = GetCommand("wq_Stinfo_bInsert");
			// STLVL is a one-character Char, so only the first character of a longer value is
			// sent.
			SqlParameter param_STLVL                   = commandAdp.InsertCommand.Parameters.Add( "@STLVL", SqlDbType.Char, 1);
			param_STLVL.Value                          = wq_Stinfo_bData.STLVL;
			// MNFRQ and ATST are Float parameters with no size, sent as double-precision values.
			SqlParameter param_MNFRQ                   = commandAdp.InsertCommand.Parameters.Add( "@MNFRQ", SqlDbType.Float);
			param_MNFRQ.Value                          = wq_Stinfo_bData.MNFRQ;
			SqlParameter param_ATST                    = commandAdp.InsertCommand.Parameters.Add( "@ATST", SqlDbType.Float);
			param_ATST.Value                           = wq_Stinfo_bData.ATST;
			// STCD is VarChar(8) here and in update. The lookups below accept up to 50 characters,
			// so a code longer than 8 is truncated when stored but not when searched.
			SqlParameter param_STCD                    = commandAdp.InsertCommand.Parameters.Add( "@STCD", SqlDbType.VarChar, 8);
			param_STCD.Value                           = wq_Stinfo_bData.STCD;
			SqlParameter param_MSUNIT                  = commandAdp.InsertCommand.Parameters.Add( "@MSUNIT", SqlDbType.VarChar, 30);
			param_MSUNIT.Value                         = wq_Stinfo_bData.MSUNIT;
			SqlParameter param_FNDYM                   = commandAdp.InsertCommand.Parameters.Add("@FNDYM", SqlDbType.VarChar, 50);
			param_FNDYM.Value                          = wq_Stinfo_bData.FNDYM;
			// NT allows up to 254 characters and STADDR up to 60. Longer strings are truncated to
			// those sizes.
			SqlParameter param_NT                      = commandAdp.InsertCommand.Parameters.Add("@NT", SqlDbType.VarChar, 254);
			param_NT.Value                             = wq_Stinfo_bData.NT;
			SqlParameter param_STADDR                  = commandAdp.InsertCommand.Parameters.Add("@STADDR", SqlDbType.VarChar, 60);
			param_STADDR.Value                         = wq_Stinfo_bData.STADDR;
			// ADCD and NTLA are limited to 6 characters and ESLO to 7. For example, a 9-character
			// ESLO value is sent as its first 7 characters.
			SqlParameter param_ADCD                    = commandAdp.InsertCommand.Parameters.Add("@ADCD", SqlDbType.VarChar, 6);
			param_ADCD.Value                           = wq_Stinfo_bData.ADCD;
			SqlParameter param_MUNIT                   = commandAdp.InsertCommand.Parameters.Add("@MUNIT", SqlDbType.VarChar, 30);
			param_MUNIT.Value                          = wq_Stinfo_bData.MUNIT;
			// RVNM, STNM, BNNM and SUBNM are each limited to 30 characters, while the msunit, bnnm
			// and subnm lookups bind up to 50.
			SqlParameter param_RVNM                    = commandAdp.InsertCommand.Parameters.Add("@RVNM", SqlDbType.VarChar, 30);
			param_RVNM.Value                           = wq_Stinfo_bData.RVNM;
			SqlParameter param_ESLO                    = commandAdp.InsertCommand.Parameters.Add("@ESLO", SqlDbType.VarChar, 7);
			param_ESLO.Value                           = wq_Stinfo_bData.ESLO;
			SqlParameter param_NTLA                    = commandAdp.InsertCommand.Parameters.Add("@NTLA", SqlDbType.VarChar, 6);
			param_NTLA.Value                           = wq_Stinfo_bData.NTLA;
			SqlParameter param_STNM                    = commandAdp.InsertCommand.Parameters.Add("@STNM", SqlDbType.VarChar, 30);
			param_STNM.Value                           = wq_Stinfo_bData.STNM;
			SqlParameter param_BNNM                    = commandAdp.InsertCommand.Parameters.Add("@BNNM", SqlDbType.VarChar, 30);
			param_BNNM.Value                           = wq_Stinfo_bData.BNNM;
			SqlParameter param_SUBNM                   = commandAdp.InsertCommand.Parameters.Add("@SUBNM", SqlDbType.VarChar, 30);
			param_SUBNM.Value                          = wq_Stinfo_bData.SUBNM;
			con.Open();
			// Returns the affected-row count, for example 1 after one inserted row.
			int rst=commandAdp.InsertCommand.ExecuteNonQuery();
			con.Close();
			return rst;
		}

		public int  update(Wq_Stinfo_bData wq_Stinfo_bData)
		{
			// The parameter list is identical to insert, field by field. A change to one list
			// needs the same change in the other to keep the two commands consistent.
			commandAdp.UpdateCommand = GetCommand("wq_Stinfo_bUpdate");
			SqlParameter param_STLVL                   = commandAdp.UpdateCommand.Parameters.Add( "@STLVL", SqlDbType.Char, 1);
			param_STLVL.Value                          = wq_Stinfo_bData.STLVL;
			SqlParameter param_MNFRQ                   = commandAdp.UpdateCommand.Parameters.Add( "@MNFRQ", SqlDbType.Float);
			param_MNFRQ.Value                          = wq_Stinfo_bData.MNFRQ;
			SqlParameter param_ATST                    = commandAdp.UpdateCommand.Parameters.Add( "@ATST", SqlDbType.Float);
			param_ATST.Value                           = wq_Stinfo_bData.ATST;
			SqlParameter param_STCD                    = commandAdp.UpdateCommand.Parameters.Add( "@STCD", SqlDbType.VarChar, 8);
			param_STCD.Value                           = wq_Stinfo_bData.STCD;
			SqlParameter param_MSUNIT                  = commandAdp.UpdateCommand.Parameters.Add( "@MSUNIT", SqlDbType.VarChar, 30);
			param_MSUNIT.Value                         = wq_Stinfo_bData.MSUNIT;
			SqlParameter param_FNDYM                   = commandAdp.UpdateCommand.Parameters.Add("@FNDYM", SqlDbType.VarChar, 50);
			param_FNDYM.Value                          = wq_Stinfo_bData.FNDYM;
			SqlParameter param_NT                      = commandAdp.UpdateCommand.Parameters.Add("@NT", SqlDbType.VarChar, 254);
			param_NT.Value                             = wq_Stinfo_bData.NT;
			SqlParameter param_STADDR                  = commandAdp.UpdateCommand.Parameters.Add("@STADDR", SqlDbType.VarChar, 60);
			param_STADDR.Value                         = wq_Stinfo_bData.STADDR;
			SqlParameter param_ADCD                    = commandAdp.UpdateCommand.Parameters.Add("@ADCD", SqlDbType.VarChar, 6);
			param_ADCD.Value                           = wq_Stinfo_bData.ADCD;
			SqlParameter param_MUNIT                   = commandAdp.UpdateCommand.Parameters.Add("@MUNIT", SqlDbType.VarChar, 30);
			param_MUNIT.Value                          = wq_Stinfo_bData.MUNIT;
			SqlParameter param_RVNM                    = commandAdp.UpdateCommand.Parameters.Add("@RVNM", SqlDbType.VarChar, 30);
			param_RVNM.Value                           = wq_Stinfo_bData.RVNM;
			SqlParameter param_ESLO                    = commandAdp.UpdateCommand.Parameters.Add("@ESLO", SqlDbType.VarChar, 7);
			param_ESLO.Value                           = wq_Stinfo_bData.ESLO;
			SqlParameter param_NTLA                    = commandAdp.UpdateCommand.Parameters.Add("@NTLA", SqlDbType.VarChar, 6);
			param_NTLA.Value                           = wq_Stinfo_bData.NTLA;
			SqlParameter param_STNM                    = commandAdp.UpdateCommand.Parameters.Add("@STNM", SqlDbType.VarChar, 30);
			param_STNM.Value                           = wq_Stinfo_bData.STNM;
			SqlParameter param_BNNM                    = commandAdp.UpdateCommand.Parameters.Add("@BNNM", SqlDbType.VarChar, 30);
			param_BNNM.Value                           = wq_Stinfo_bData.BNNM;
			SqlParameter param_SUBNM                   = commandAdp.UpdateCommand.Parameters.Add("@SUBNM", SqlDbType.VarChar, 30);
			param_SUBNM.Value                          = wq_Stinfo_bData.SUBNM;
			con.Open();
			// The result is the count of rows the command changed and can be 0.
			int rst=commandAdp.UpdateCommand.ExecuteNonQuery();
			con.Close();
			return rst;
		}

		/// <summary>
		/// 根据msunit查询站点
		/// </summary>
		/// <param name="msunit"></param>
		/// <returns></returns>
		public DataSet SelectByMsUnit(string msunit)
		{
			// The connection is opened before the parameter is added, which is allowed because
			// nothing runs until the execute call. Fill returns the rows in result.Tables[0].
			commandAdp.SelectCommand = GetCommand("Wq_stinfo_bSelectByMsunit");
			this.con.Open();
            SqlParameter param_msunit = new SqlParameter("@msunit",SqlDbType.VarChar,50);
			param_msunit.Value = msunit;
            this.commandAdp.SelectCommand.Parameters.Add(param_msunit);
            this.commandAdp.SelectCommand.ExecuteNonQuery();
			DataSet result= new DataSet();
			this.commandAdp.Fill(result);
			// Fill does not close an already open connection, so this Close is what releases it.
			this.con.Close();
			return result;
			
		}

		/// <summary>
		/// 根据msunit查询全部站点
		/// </summary>
		/// <param name="msunit"></param>
		/// <returns></returns>
		public SqlDataReader SelectAllByMsUnit(string msunit) 
		{
			// Unlike SelectByMsUnit, this lookup returns a reader instead of a DataSet, and it
			// uses a different command.
			base.commandAdp.SelectCommand = base.GetCommand("Wq_stinfo_bSelectAllByMsUnit");

			SqlParameter param_msunit = new SqlParameter("@msunit",SqlDbType.VarChar,50);
			param_msunit.Value = msunit;
			base.commandAdp.SelectCommand.Parameters.Add(param_msunit);
			
			this.con.Open();

			// CloseConnection closes the connection when the caller closes the reader. The caller
			// must close the reader.
			SqlDataReader sqlDataReader_result =  base.commandAdp.SelectCommand.ExecuteReader(CommandBehavior.CloseConnection);

			return sqlDataReader_result;
		}

		/// <summary>
		/// 根据流域和测区查询站是否存在
		/// </summary>
		/// <param name="msunit"></param>
		/// <param name="bnnm"></param>
		/// <param name="subnm"></param>
		/// <returns></returns>
		public SqlDataReader SelectAllByMsUnit(string msunit,string bnnm, string subnm) 
		{
			// This overload differs only in parameter count. It binds msunit, bnnm and subnm as
			// VarChar(50) each, in that order.
			base.commandAdp.SelectCommand = base.GetCommand("Wq_stinfo_bSelectAllByMsunitAndBnnmAndSubnm");

			SqlParameter param_msunit = new SqlParameter("@msunit",SqlDbType.VarChar,50);
			param_msunit.Value = msunit;
			base.commandAdp.SelectCommand.Parameters.Add(param_msunit);
			
			SqlParameter param_bnnm = new SqlParameter("@bnnm",SqlDbType.VarChar,50);
			param_bnnm.Value = bnnm;
			base.commandAdp.SelectCommand.Parameters.Add(param_bnnm);

			SqlParameter param_subnm = new SqlParameter("@subnm",SqlDbType.VarChar,50);
			param_subnm.Value = subnm;
			base.commandAdp.SelectCommand.Parameters.Add(param_subnm);
			
			this.con.Open();

			// The returned reader keeps the connection open until the caller closes it.
			SqlDataReader sqlDataReader_result =  base.commandAdp.SelectCommand.ExecuteReader(CommandBehavior.CloseConnection);

			return sqlDataReader_result;
		}

		/// <summary>
		/// 根据站码查询站
		/// </summary>
		/// <param name="stcd"></param>
		/// <returns></returns>
		public SqlDataReader SelectAllByStcd(string stcd) 
		{
			// Returns the station rows for one code. It uses a different command from
			// SelectStcdByStcd, which takes the same @stcd parameter.
			base.commandAdp.SelectCommand = base.GetCommand("Wq_stinfo_bSelectAllByStcd");

			SqlParameter param_stcd = new SqlParameter("@stcd",SqlDbType.VarChar,50);
			param_stcd.Value = stcd;
			base.commandAdp.SelectCommand.Parameters.Add(param_stcd);
			
			this.con.Open();

			// The caller must close the reader, because that is what closes the connection.
			SqlDataReader sqlDataReader_result =  base.commandAdp.SelectCommand.ExecuteReader(CommandBehavior.CloseConnection);

			return sqlDataReader_result;
		}

		/// <summary>
		/// 根据站码查询是否存在
		/// </summary>
		/// <param name="stcd"></param>
		/// <returns></returns>
		public SqlDataReader SelectStcdByStcd(string stcd) 
		{
			// Binds the same VarChar(50) @stcd as SelectAllByStcd but runs the
			// Wq_stinfo_bSelectStcdByStcd command.
			base.commandAdp.SelectCommand = base.GetCommand("Wq_stinfo_bSelectStcdByStcd");

			SqlParameter param_stcd = new SqlParameter("@stcd",SqlDbType.VarChar,50);
			param_stcd.Value = stcd;
			base.commandAdp.SelectCommand.Parameters.Add(param_stcd);
			
			this.con.Open();

			// As with the other reader methods, the connection closes only when the caller closes
			// this reader.
			SqlDataReader sqlDataReader_result =  base.commandAdp.SelectCommand.ExecuteReader(CommandBehavior.CloseConnection);

			return sqlDataReader_result;
		}
	}
}
