/*
 * Wraps the cashier stored procedures for checkout, guest lookup, room-fee posting and folio
 * editing, with one public method per procedure. All of them use the connection con and the data
 * adapter commandAdp, which this partial class shares with the rest of the class. Each method
 * builds a new SqlCommand of type StoredProcedure, declares parameters with fixed SQL types and
 * sizes, assigns the caller's strings to them and runs the procedure. Row-returning procedures go
 * through commandAdp.Fill into a new DataSet, and the adapter opens and closes the connection
 * itself; the other methods open con, call ExecuteScalar or ExecuteNonQuery and close it in a
 * finally block, so the next call finds it closed. Errors raised inside the try blocks are
 * rethrown as ApplicationException carrying the original exception's ToString text.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DA
{
	public partial class Cashier2006DA: IDisposable
	{
		//根据ASF转过来的参数取得当前组合的数量，当前组合的Serial编码
		public DataSet GetSerialListByItemListDA(string strFolio,string strRoom,string strRegister,string strWholeSerial)
		{			
			// Each call gets its own command object, but it runs on the shared connection con, so
			// the command lives only for this call while the connection outlives it.
			SqlCommand commandGetSerialList=new SqlCommand();
			commandGetSerialList.Connection=con;
			commandGetSerialList.CommandText="hy2005_Cashier_P_GetSerialListByItemList";
			commandGetSerialList.CommandType=CommandType.StoredProcedure;

			//参数
			commandGetSerialList.Parameters.Add(new SqlParameter("@strFolio",SqlDbType.VarChar,1));
			commandGetSerialList.Parameters.Add(new SqlParameter("@strRoom",SqlDbType.VarChar,6));
			commandGetSerialList.Parameters.Add(new SqlParameter("@strRegister",SqlDbType.Int));
			// Text has no size limit, so the whole serial string is sent as given. The VarChar
			// parameters above are cut to their declared size: a folio string "AB" goes as "A",
			// and a room string longer than six characters loses its tail.
			commandGetSerialList.Parameters.Add(new SqlParameter("@strWholeSerial",SqlDbType.Text));

			//赋值
			commandGetSerialList.Parameters["@strFolio"].Value=strFolio;
			commandGetSerialList.Parameters["@strRoom"].Value=strRoom;
			// @strRegister is declared Int but receives a string. The conversion happens when the
			// command runs, so a register number that is not numeric fails inside Fill and is
			// caught below.
			commandGetSerialList.Parameters["@strRegister"].Value=strRegister;
			commandGetSerialList.Parameters["@strWholeSerial"].Value=strWholeSerial;
			
			DataSet myDataSet=new DataSet();
			// commandAdp is shared, and every query method in this file overwrites its
			// SelectCommand. Calls on one instance must therefore run one after another, or a Fill
			// could run another method's command.
			commandAdp.SelectCommand=commandGetSerialList;
			try
			{
				// Fill opens con when it is closed and closes it again afterwards, which is why
				// this path has no explicit Open or finally. Each result set the procedure returns
				// becomes a table of myDataSet, in order.
				commandAdp.Fill(myDataSet);
				return myDataSet;
			}
			catch(Exception ex)
			{
				// ex.ToString() puts the original type, message and stack trace into the new
				// message, but the original is not attached as InnerException. Callers can only
				// catch ApplicationException and read the text; every catch in this file does the
				// same.
				throw new ApplicationException(ex.ToString());
			}
		}


		
		#region 散客结帐
		//自动结转为总台消费
		public int CheckOutAutoTxToTaMainDA(string strAcct,string strRegister,string strClerk)
		{
			SqlCommand comm=new SqlCommand();
			comm.Connection=con;
			comm.CommandText="hy2005_cashier_p_CheckOut_TxCompany";
			comm.CommandType=CommandType.StoredProcedure;

			//参数
			comm.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			// @mp_success is the only value read back from this procedure. Here it is declared
			// Int, while the checkout and folio methods below declare their flag as TinyInt.
			comm.Parameters.Add(new SqlParameter( "@mp_success", SqlDbType.Int ));

			//赋值
			comm.Parameters["@mp_acct"].Value=strAcct;
			comm.Parameters["@mp_register"].Value=strRegister;
			comm.Parameters["@mp_clerk"].Value=strClerk;
			// Marking @mp_success as Output lets the procedure write its status into it, and the
			// value can be read once ExecuteNonQuery returns.
			comm.Parameters[ "@mp_success" ].Direction = ParameterDirection.Output;                
			// After a successful run result always holds the procedure's flag; on failure the
			// method throws instead, so the initial 0 is never returned.
			int result=0;
			// Open is called before the try, so if opening fails that exception escapes unwrapped
			// and the finally does not run. con must be closed at this point, which the finally
			// blocks of the explicit-open methods in this file ensure.
			comm.Connection.Open();
			try
			{
				comm.ExecuteNonQuery();
				// If the procedure leaves @mp_success unset, Value is DBNull. Its ToString is an
				// empty string, Convert.ToInt32 of that throws FormatException, and the catch
				// wraps it.
				result = System.Convert.ToInt32(comm.Parameters[ "@mp_success" ].Value.ToString());
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				// Closing in finally returns con to the closed state on success and on failure, so
				// the next Open or Fill starts from a known state.
				comm.Connection.Close();
			}
			return result;
		}


		//执行结账操作
		public int CheckOutRoomByUnitInvoiceDA(string strAcct,string strRegister,string strRoom,string strClerk,string strContinue)
		{
			SqlCommand commandCheckOut=new SqlCommand();
			commandCheckOut.Connection=con;
			commandCheckOut.CommandText="hy2005_cashier_p_checkout";
			commandCheckOut.CommandType=CommandType.StoredProcedure;

			//参数
			commandCheckOut.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			commandCheckOut.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			// @mp_room allows 60 characters, wider than the 6 or 10 used elsewhere in this file,
			// so longer room strings pass through here without being cut.
			commandCheckOut.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,60));
			commandCheckOut.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			commandCheckOut.Parameters.Add(new SqlParameter("@mp_Continue",SqlDbType.SmallInt));

			//赋值
			commandCheckOut.Parameters["@mp_acct"].Value=strAcct;
			commandCheckOut.Parameters["@mp_register"].Value=strRegister;
			commandCheckOut.Parameters["@mp_room"].Value=strRoom;
			commandCheckOut.Parameters["@mp_clerk"].Value=strClerk;
			// strContinue goes into a SmallInt, so when the command runs it must parse as a whole
			// number from -32768 to 32767.
			commandCheckOut.Parameters["@mp_Continue"].Value=strContinue;
            // The output flag is added after the inputs are set. Its place in the collection does
            // not matter, because stored procedure parameters are matched by name.
            commandCheckOut.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));
			commandCheckOut.Parameters["@mp_success"].Direction=ParameterDirection.Output;

			commandCheckOut.Connection.Open();
			try
			{
				commandCheckOut.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				commandCheckOut.Connection.Close();
			}
			// Output values stay on the parameter object, so reading the flag after the finally
			// has closed con works. This line is outside the try, though: an unset flag (DBNull
			// gives an empty string) throws FormatException unwrapped, not ApplicationException.
			int result=Convert.ToInt32(commandCheckOut.Parameters["@mp_success"].Value.ToString());
			return result;
		}


		//散客结账的时候一次性扣房租的PreTransfer提示:判断该散客账户中已经转了，转入房租的account
		public int IfAddRoomFeeDA(string strRegister)
		{
			SqlCommand commandIfAddRoomFee=new SqlCommand();
			commandIfAddRoomFee.Connection=con;
			commandIfAddRoomFee.CommandText="hy2005_cashier_p_IfAddRmFee";
			commandIfAddRoomFee.CommandType=CommandType.StoredProcedure;
			commandIfAddRoomFee.Parameters.Add(new SqlParameter("@strRegister",SqlDbType.Int));
			commandIfAddRoomFee.Parameters["@strRegister"].Value=strRegister;
			commandIfAddRoomFee.Connection.Open();
			int intReturn;
			try
			{
				// ExecuteScalar returns the first column of the first row. With no rows it yields
				// null and ToString throws NullReferenceException; with DBNull it yields an empty
				// string and Convert throws FormatException. The catch wraps both.
				intReturn=Convert.ToInt32(commandIfAddRoomFee.ExecuteScalar().ToString());
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				commandIfAddRoomFee.Connection.Close();
			}
			return intReturn;
		}
		

		public int IfAddHourRoomFeeDA(string strRegister)
		{
			SqlCommand commandIfAddRoomFee=new SqlCommand();
			commandIfAddRoomFee.Connection=con;
			commandIfAddRoomFee.CommandText="hy2005_cashier_p_IfHourRoom";
			commandIfAddRoomFee.CommandType=CommandType.StoredProcedure;
			commandIfAddRoomFee.Parameters.Add(new SqlParameter("@strRegister",SqlDbType.Int));
			commandIfAddRoomFee.Parameters["@strRegister"].Value=strRegister;
			commandIfAddRoomFee.Connection.Open();
			int intReturn;
			try
			{
				intReturn=Convert.ToInt32(commandIfAddRoomFee.ExecuteScalar().ToString());
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				commandIfAddRoomFee.Connection.Close();
			}
			return intReturn;
		}

		#endregion


		#region 散客查询
		//判断散客一般信息有没有修改
		public int IfExistGstMessageDA(string strRegister)
		{
			SqlCommand commandGstMsg=new SqlCommand();
			commandGstMsg.Connection=con;
			commandGstMsg.CommandText="Hy2005_cashier_p_IfExistGstMsg";
			commandGstMsg.CommandType=CommandType.StoredProcedure;
			// From here on the register parameter is named @mp_register, because each name must
			// match the parameter declared by its own procedure.
			commandGstMsg.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			commandGstMsg.Parameters["@mp_register"].Value=strRegister;
			commandGstMsg.Connection.Open();
			int intReturn;
			try
			{
				// The value is converted through its string form, so a first column holding text
				// that is not an integer fails here and is wrapped.
				intReturn=Convert.ToInt32(commandGstMsg.ExecuteScalar().ToString());
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				commandGstMsg.Connection.Close();
			}
			return intReturn;
		}


		//判断散客保密条只有有没有修改
		public int IfExistGstBorrowDA(string strRegister)
		{
			SqlCommand commandGstBorrow=new SqlCommand();
			commandGstBorrow.Connection=con;
			commandGstBorrow.CommandText="Hy2005_cashier_p_IfExistGstBorrow";
			commandGstBorrow.CommandType=CommandType.StoredProcedure;
			commandGstBorrow.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			commandGstBorrow.Parameters["@mp_register"].Value=strRegister;
			commandGstBorrow.Connection.Open();
			int intReturn;
			try
			{
				// Same scalar pattern as IfExistGstMessageDA against the borrow procedure; the
				// returned int is that procedure's first selected value.
				intReturn=Convert.ToInt32(commandGstBorrow.ExecuteScalar().ToString());
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				commandGstBorrow.Connection.Close();
			}
			return intReturn;
		}


		//得到散客一般信息
		public DataSet GetGstMessageDA(string strRegister)
		{		
			SqlCommand commandGstMsg=new SqlCommand();
			commandGstMsg.Connection=con;
			commandGstMsg.CommandText="hy2005_cashier_p_gstmsg";
			commandGstMsg.CommandType=CommandType.StoredProcedure;

			//参数定义
			commandGstMsg.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
            
            //参数设置
			commandGstMsg.Parameters["@mp_register"].Value=strRegister;
            
			// A new DataSet is built on every call, so the caller owns the result and later
			// queries do not change it.
			DataSet myDataSet=new DataSet();
			commandAdp.SelectCommand=commandGstMsg;
			try
			{
				// With con closed, the adapter opens and closes it around this Fill; only a
				// connection that was already open is left open.
				commandAdp.Fill(myDataSet);
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return myDataSet;
		}


		//取得保密条
		public DataSet GetGstBorrowDA(string strRegister)
		{
			SqlCommand commandBorrow=new SqlCommand();
			commandBorrow.Connection=con;
			commandBorrow.CommandText="hy2005_cashier_p_gstborrow";
			commandBorrow.CommandType=CommandType.StoredProcedure;
			
			//参数
			commandBorrow.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));

			//参数赋值
			commandBorrow.Parameters["@mp_register"].Value=strRegister;
            
			DataSet myDataSet=new DataSet();
			commandAdp.SelectCommand=commandBorrow;
			try
			{
				// Same adapter pattern as GetGstMessageDA; the set is returned only if Fill
				// succeeds.
				commandAdp.Fill(myDataSet);
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return myDataSet;
		}


		#endregion


		#region 散客入账
		/// <summary>
		/// Calls the pre-settlement room fee procedure and returns three strings in a fixed order:
		/// index 0 is the pre-settled room fee, index 1 the all-settle fee and index 2 the success
		/// flag. Callers must index by that order.
		/// </summary>
		public string[] GetForeordainRoomFeeDA(string strAcct,string strRegister,string strAcctType,string strRoom,string strAddRMFeeMark,string strPreDays,string strClerk)
		{
			SqlCommand commandForeordainRM=new SqlCommand();
			commandForeordainRM.Connection=con;
			commandForeordainRM.CommandText="hy2005_cashier_p_calpresettlermfee";
			commandForeordainRM.CommandType=CommandType.StoredProcedure;
			
			//参数
			commandForeordainRM.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			commandForeordainRM.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			// @mp_accttype and @mp_addrmfee are TinyInt, so strAcctType and strAddRMFeeMark must
			// parse to a value from 0 to 255. A value such as 300 or -1 fails when the command
			// runs.
			commandForeordainRM.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
			commandForeordainRM.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,10));
			commandForeordainRM.Parameters.Add(new SqlParameter("@mp_addrmfee",SqlDbType.TinyInt));
			commandForeordainRM.Parameters.Add(new SqlParameter("@mp_predays",SqlDbType.Int));
			commandForeordainRM.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));

			//输出参数
			commandForeordainRM.Parameters.Add(new SqlParameter("@mp_presettlermfee",SqlDbType.VarChar,30));
			commandForeordainRM.Parameters.Add(new SqlParameter("@mp_allsettlefee",SqlDbType.VarChar,30));
			commandForeordainRM.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));
			
			//赋值
			commandForeordainRM.Parameters["@mp_acct"].Value=strAcct;
			commandForeordainRM.Parameters["@mp_register"].Value=strRegister;
			commandForeordainRM.Parameters["@mp_accttype"].Value=strAcctType;
			commandForeordainRM.Parameters["@mp_room"].Value=strRoom;
			commandForeordainRM.Parameters["@mp_addrmfee"].Value=strAddRMFeeMark;
			commandForeordainRM.Parameters["@mp_predays"].Value=strPreDays;
			commandForeordainRM.Parameters["@mp_clerk"].Value=strClerk;
			
			//输出赋值
			commandForeordainRM.Parameters["@mp_presettlermfee"].Direction=ParameterDirection.Output;
			commandForeordainRM.Parameters["@mp_allsettlefee"].Direction=ParameterDirection.Output;
			commandForeordainRM.Parameters["@mp_success"].Direction=ParameterDirection.Output;
	
			commandForeordainRM.Connection.Open();
			try
			{
				commandForeordainRM.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				commandForeordainRM.Connection.Close();
			}
			
			// Any output the procedure did not set comes back as DBNull and becomes an empty
			// string here rather than throwing, so callers must handle empty entries.
			string strPreSettleRmFee=commandForeordainRM.Parameters["@mp_presettlermfee"].Value.ToString();
			string strAllSettleFee=commandForeordainRM.Parameters["@mp_allsettlefee"].Value.ToString();
			string strResult=commandForeordainRM.Parameters["@mp_success"].Value.ToString();
			string[] myReturn={strPreSettleRmFee,strAllSettleFee,strResult};
			return myReturn;
		}


		//散客预付房费
		public string[] PreCalRmFeeDA(string strAcct
									,string strAcctType
									,string strRegister
									,string strRoom
									,string strAddRmFeeMark
									,string strPreDays
									,string strClerk
                                    ,string strUserID)
		{
			SqlCommand commandPreCalRmFee=new SqlCommand();
			commandPreCalRmFee.Connection=con;
			// Unlike GetForeordainRoomFeeDA, this procedure also takes the user ID and returns
			// only a fee value and a flag.
			commandPreCalRmFee.CommandText="hy2005_cashier_p_YuJie_insertTransTemp";
			commandPreCalRmFee.CommandType=CommandType.StoredProcedure;
			//参数
			commandPreCalRmFee.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			// @mp_accttype is Int here but TinyInt in GetForeordainRoomFeeDA, so the same
			// account-type string is checked against different ranges.
			commandPreCalRmFee.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.Int));
			commandPreCalRmFee.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			commandPreCalRmFee.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,10));
			commandPreCalRmFee.Parameters.Add(new SqlParameter("@mp_addRmFeeMark",SqlDbType.Int));
			commandPreCalRmFee.Parameters.Add(new SqlParameter("@mp_preDays",SqlDbType.Int));
			commandPreCalRmFee.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
            commandPreCalRmFee.Parameters.Add(new SqlParameter("@mp_userid",SqlDbType.VarChar,30));
			// Float maps to a .NET double. The returned fee string is that double's ToString in
			// the current culture, for example "368.5" or "368,5" depending on the thread's
			// culture.
			commandPreCalRmFee.Parameters.Add(new SqlParameter("@mp_preCalRmFee",SqlDbType.Float));
			commandPreCalRmFee.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.Int));

			//赋值
			commandPreCalRmFee.Parameters["@mp_acct"].Value=strAcct;
			commandPreCalRmFee.Parameters["@mp_accttype"].Value=strAcctType;
            commandPreCalRmFee.Parameters["@mp_register"].Value=strRegister;
			commandPreCalRmFee.Parameters["@mp_room"].Value=strRoom;
			commandPreCalRmFee.Parameters["@mp_addRmFeeMark"].Value=strAddRmFeeMark;
			commandPreCalRmFee.Parameters["@mp_preDays"].Value=strPreDays;
			commandPreCalRmFee.Parameters["@mp_clerk"].Value=strClerk;
            commandPreCalRmFee.Parameters["@mp_userid"].Value=strUserID;
			commandPreCalRmFee.Parameters["@mp_preCalRmFee"].Direction=ParameterDirection.Output;
			commandPreCalRmFee.Parameters["@mp_success"].Direction=ParameterDirection.Output;
			
			commandPreCalRmFee.Connection.Open();
			try
			{
				commandPreCalRmFee.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				commandPreCalRmFee.Connection.Close();
			}
			
			string strPreCalRmFee=commandPreCalRmFee.Parameters["@mp_preCalRmFee"].Value.ToString();
			string strResult=commandPreCalRmFee.Parameters["@mp_success"].Value.ToString();
			// The returned order is the fee first and the success flag second; an unset output
			// becomes an empty string.
			string[] myReturn={strPreCalRmFee,strResult};
			return myReturn;
		}


		//跟帐户有没有转账关系
		public int IsExistTransferRelationForFolioDA(string strAcct,string strAcctType,string strFolioCode)
		{
			SqlCommand commandIsExistRelation=new SqlCommand();
			commandIsExistRelation.Connection=con;
			commandIsExistRelation.CommandText="hy2005_cashier_p_YuJie_IfExistTansferRelationsForFolio";
			commandIsExistRelation.CommandType=CommandType.StoredProcedure;
			commandIsExistRelation.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			commandIsExistRelation.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.Int));
			// The folio code is a single character, so a longer string is cut to its first
			// character before the procedure sees it.
			commandIsExistRelation.Parameters.Add(new SqlParameter("@mp_code",SqlDbType.VarChar,1));
			
			commandIsExistRelation.Parameters["@mp_acct"].Value=strAcct;
			commandIsExistRelation.Parameters["@mp_accttype"].Value=strAcctType;
			commandIsExistRelation.Parameters["@mp_code"].Value=strFolioCode;
			
			commandIsExistRelation.Connection.Open();
			int intReturn=0;
			try
			{
				// The first selected value is converted to int; a missing row or a non-numeric
				// value ends in a wrapped exception.
				intReturn=Convert.ToInt32(commandIsExistRelation.ExecuteScalar().ToString());
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				commandIsExistRelation.Connection.Close();
			}
			return intReturn ;
		}


		//删除改操作员以前入账的所有临时账
		public void DeleteTransTempDA(string strRegister,string strClerk,string strUserID)
		{
			SqlCommand commandDeleteTransTemp=new SqlCommand();
			commandDeleteTransTemp.Connection=con;
			commandDeleteTransTemp.CommandText="hy2005_cashier_p_YuJie_deleteTransTemp";
			commandDeleteTransTemp.CommandType=CommandType.StoredProcedure;
			commandDeleteTransTemp.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			commandDeleteTransTemp.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			commandDeleteTransTemp.Parameters.Add(new SqlParameter("@mp_userid",SqlDbType.VarChar,30));
			
			commandDeleteTransTemp.Parameters["@mp_register"].Value=strRegister;
			commandDeleteTransTemp.Parameters["@mp_clerk"].Value=strClerk;
			commandDeleteTransTemp.Parameters["@mp_userid"].Value=strUserID;
			
			commandDeleteTransTemp.Connection.Open();
			try
			{
				// No result is read back. Success shows only in the absence of an exception, so a
				// run that deletes no rows still returns normally.
				commandDeleteTransTemp.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				commandDeleteTransTemp.Connection.Close();
			}
		}

		#endregion


		#region 账户编辑
		//得到带出签单风格
		public DataSet GetPostCtrlTemplateDA()
		{
			SqlCommand commandPostCtrlTemplate=new SqlCommand();
			commandPostCtrlTemplate.Connection=con;
			commandPostCtrlTemplate.CommandText="hy2005_Cashier_P_GetPostCtrlTemplate";
			commandPostCtrlTemplate.CommandType=CommandType.StoredProcedure;

			DataSet myDataSet=new DataSet();
			// The procedure takes no parameters, so the command goes to the adapter as it was
			// built.
			commandAdp.SelectCommand=commandPostCtrlTemplate;
			try
			{
				commandAdp.Fill(myDataSet);
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return myDataSet;
		}


		//得到保密信息
		public string GetGstNameByAcctDA(string strAcct,string strAcctType)
		{
			SqlCommand commandGstBorrow=new SqlCommand();
			commandGstBorrow.Connection=con;
			commandGstBorrow.CommandText="hy2005_cashier_p_GetGstNameByAcct";
			commandGstBorrow.CommandType=CommandType.StoredProcedure;

			//参数
			commandGstBorrow.Parameters.Add(new SqlParameter("@mp_Acct",SqlDbType.Int));
			// The account type is sent as VarChar(3), not as a number, so no numeric conversion
			// takes place; strings longer than three characters are cut.
			commandGstBorrow.Parameters.Add(new SqlParameter("@mp_AcctType",SqlDbType.VarChar,3));

			//赋值
			commandGstBorrow.Parameters["@mp_Acct"].Value=strAcct;
			commandGstBorrow.Parameters["@mp_AcctType"].Value=strAcctType;

			string strReturnName="";
			commandGstBorrow.Connection.Open();
			try
			{
				// A DBNull name becomes an empty string. If no row comes back at all,
				// ExecuteScalar returns null and ToString throws, which the catch wraps.
				strReturnName=commandGstBorrow.ExecuteScalar().ToString();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				commandGstBorrow.Connection.Close();
			}
			return strReturnName;
		}


		//通过acct,code查询是已有此code号存在
		public int IfExistFolioCodeByCodeDA(string strAcct,string strCode)
		{
			SqlCommand commandIfExist=new SqlCommand();
			commandIfExist.Connection=con;
			commandIfExist.CommandText="hy2005_Cashier_P_IfExistFolioCodeByCode";
			commandIfExist.CommandType=CommandType.StoredProcedure;
			commandIfExist.Parameters.Add(new SqlParameter("@mp_Acct",SqlDbType.Int));
			// The code is a single character, so only the first character of strCode is checked.
			commandIfExist.Parameters.Add(new SqlParameter("@mp_Code",SqlDbType.VarChar,1));
			commandIfExist.Parameters["@mp_Acct"].Value=strAcct;
			commandIfExist.Parameters["@mp_Code"].Value=strCode;
			int intReturn=0;
			commandIfExist.Connection.Open();
			try
			{
				// The int is whatever first value the procedure selects, converted through its
				// string form.
				intReturn=Convert.ToInt32(commandIfExist.ExecuteScalar().ToString());
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				commandIfExist.Connection.Close();
			}
			return intReturn;
		}


		//添加或修改账户
		public int InsertOrUpdateFolioDA(string strAcct
										,string strAcctType
										,string strCode
										,string strDescp
										,string strTxToRegister
										,string strTxToGrpAcct
										,string strTxToCompanyAcct
										,string strTxToArAcct
										,string strTxToMemCardNo
										,string strTxToFolio
										,string strTxType
										,string strTotalComm
										,string strClerk
										,string strModule
										,int nInsertOrUpdate
                                        ,string strRegister)
			
		{
			// nInsertOrUpdate chooses the procedure: 0 runs the insert procedure, and any other
			// value, such as 1 or -1, runs the update one. Both receive the identical parameter
			// list below, so both procedures must declare all of these names.
			SqlCommand commandGstFolio=new SqlCommand();
			commandGstFolio.Connection=con;

			//分添加和修改
			if(nInsertOrUpdate==0)commandGstFolio.CommandText="hy2005_cashier_p_folio_insert";
			else commandGstFolio.CommandText="hy2005_cashier_p_folio_update";
			commandGstFolio.CommandType=CommandType.StoredProcedure;
			
			//通用参数
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_code",SqlDbType.VarChar,1));
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_descp",SqlDbType.VarChar,60));
			// All TxTo parameters are sent on every call. Each Int one still needs a string that
			// parses as a number, because an empty string will not convert to Int when the command
			// runs.
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_TxToRegister",SqlDbType.Int));
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_TxToGrpacct",SqlDbType.Int));
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_TxToCompanyacct",SqlDbType.Int));
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_TxToAracct",SqlDbType.Int));
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_TxToMemCardNo",SqlDbType.VarChar,10));
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_TxToFolio",SqlDbType.VarChar,1));
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_TxType",SqlDbType.TinyInt));
			// Total commission travels as text of up to 30 characters, not as a numeric type.
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_TotalComm",SqlDbType.VarChar,30));
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			// @mp_module is NVarChar, so module names are sent as Unicode, unlike the VarChar
			// fields.
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.NVarChar,60));
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));

			commandGstFolio.Parameters["@mp_acct"].Value=strAcct;
			commandGstFolio.Parameters["@mp_accttype"].Value=strAcctType;
			commandGstFolio.Parameters["@mp_code"].Value=strCode;
			commandGstFolio.Parameters["@mp_descp"].Value=strDescp;
			commandGstFolio.Parameters["@mp_TxToRegister"].Value=strTxToRegister;
			commandGstFolio.Parameters["@mp_TxToGrpacct"].Value=strTxToGrpAcct;
			commandGstFolio.Parameters["@mp_TxToCompanyacct"].Value=strTxToCompanyAcct;
			commandGstFolio.Parameters["@mp_TxToAracct"].Value=strTxToArAcct;
			commandGstFolio.Parameters["@mp_TxToMemCardNo"].Value=strTxToMemCardNo;
			commandGstFolio.Parameters["@mp_TxToFolio"].Value=strTxToFolio;
			commandGstFolio.Parameters["@mp_TxType"].Value=strTxType;
			commandGstFolio.Parameters["@mp_TotalComm"].Value=strTotalComm;
			commandGstFolio.Parameters["@mp_clerk"].Value=strClerk;
			commandGstFolio.Parameters["@mp_module"].Value=strModule;
			commandGstFolio.Parameters["@mp_register"].Value=strRegister;
			commandGstFolio.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));
			commandGstFolio.Parameters["@mp_success"].Direction=ParameterDirection.Output;
			commandGstFolio.Connection.Open();
			try
			{
				commandGstFolio.ExecuteNonQuery();
				// Returning from inside the try still runs the finally, so con is closed before
				// the caller receives the flag.
				int result=Convert.ToInt32(commandGstFolio.Parameters["@mp_success"].Value.ToString());
				return result;
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				commandGstFolio.Connection.Close();
			}
		}
		
		
		//当前账户间的签单关系
		public int DeleteGstFolioDA(string strAcct,string strAcctType,string strCode,string strClerk,string strModule)
		{
			// Same flag pattern as InsertOrUpdateFolioDA, but the procedure gets only the key
			// fields, the clerk and the module.
			SqlCommand commandDeleteFolio=new SqlCommand();
			commandDeleteFolio.Connection=con;
			commandDeleteFolio.CommandText="hy2005_cashier_p_folio_delete";
			commandDeleteFolio.CommandType=CommandType.StoredProcedure;
			
			//参数
			commandDeleteFolio.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			commandDeleteFolio.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
			commandDeleteFolio.Parameters.Add(new SqlParameter("@mp_code",SqlDbType.VarChar,1));
			commandDeleteFolio.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			commandDeleteFolio.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.NVarChar,60));
			
			commandDeleteFolio.Parameters["@mp_acct"].Value=strAcct;
			commandDeleteFolio.Parameters["@mp_accttype"].Value=strAcctType;
			commandDeleteFolio.Parameters["@mp_code"].Value=strCode;
			commandDeleteFolio.Parameters["@mp_clerk"].Value=strClerk;
			commandDeleteFolio.Parameters["@mp_module"].Value=strModule;
			commandDeleteFolio.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));
			commandDeleteFolio.Parameters["@mp_success"].Direction=ParameterDirection.Output;
			int result=3;
			commandDeleteFolio.Connection.Open();
			try
			{
				commandDeleteFolio.ExecuteNonQuery();
				// After a successful run the result is the procedure's own flag; an unset flag
				// throws FormatException, which the catch wraps.
				result=Convert.ToInt32(commandDeleteFolio.Parameters["@mp_success"].Value.ToString());
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				commandDeleteFolio.Connection.Close();
			}
			return result;
		}
		//得到账户项目列表
		public DataSet GetFolioItemListDA()
		{
			SqlCommand commandGetGstFolioItemList=new SqlCommand();
			commandGetGstFolioItemList.Connection=con;
			commandGetGstFolioItemList.CommandText="hy2005_cashier_p_GetFolioItem";
			commandGetGstFolioItemList.CommandType=CommandType.StoredProcedure;
			// SelectCommand is set before the DataSet is created. The order does not matter,
			// because nothing runs until Fill.
			commandAdp.SelectCommand=commandGetGstFolioItemList;
			DataSet myDataSet=new DataSet();
			try
			{
				commandAdp.Fill(myDataSet);
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return myDataSet;
		}


		//已经通过Descp取得了FolioItem
		public DataSet GetFolioItemListByAcctDA(string strAcct,string strRegister,string strAcctType,string strIsSelected)
		{
			SqlCommand commandGetPostCtrlFolioList=new SqlCommand();
			commandGetPostCtrlFolioList.Connection=con;
			commandGetPostCtrlFolioList.CommandText="hy2005_cashier_p_GetFolioItemByAcct";
			commandGetPostCtrlFolioList.CommandType=CommandType.StoredProcedure;

			//参数
			commandGetPostCtrlFolioList.Parameters.Add(new SqlParameter("@mp_Acct",SqlDbType.Int));
			commandGetPostCtrlFolioList.Parameters.Add(new SqlParameter("@mp_Register",SqlDbType.Int));
			// Account type and selected mark are single-character VarChar parameters here, so only
			// the first character of each string is sent.
			commandGetPostCtrlFolioList.Parameters.Add(new SqlParameter("@mp_AcctType",SqlDbType.VarChar,1));
			commandGetPostCtrlFolioList.Parameters.Add(new SqlParameter("@mp_IsSelected",SqlDbType.VarChar,1));
			
			//赋值
			commandGetPostCtrlFolioList.Parameters["@mp_Acct"].Value=strAcct;
			commandGetPostCtrlFolioList.Parameters["@mp_Register"].Value=strRegister;
			commandGetPostCtrlFolioList.Parameters["@mp_AcctType"].Value=strAcctType;
			commandGetPostCtrlFolioList.Parameters["@mp_IsSelected"].Value=strIsSelected;

			DataSet myDataSet=new DataSet();
			commandAdp.SelectCommand=commandGetPostCtrlFolioList;
			try
			{
				commandAdp.Fill(myDataSet);
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return myDataSet;
		}


		//签单风格保存
		public int SavePostCtrlForQiandanDA(string strAcct
										,string strRegister
										,string strAcctType
										,string strPostCtrl
										,string strClerk
										,string strModule)
		{
			SqlCommand commandPostCtrlSave=new SqlCommand();
			commandPostCtrlSave.Connection=con;
			commandPostCtrlSave.CommandText="hy2005_cashier_p_postctrl_save";
			commandPostCtrlSave.CommandType=CommandType.StoredProcedure;
			
			//参数
			commandPostCtrlSave.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			commandPostCtrlSave.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			commandPostCtrlSave.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
			// The post-control string may hold up to 300 characters; a longer string is cut before
			// it is sent.
			commandPostCtrlSave.Parameters.Add(new SqlParameter("@mp_postctrl",SqlDbType.VarChar,300));
			commandPostCtrlSave.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			commandPostCtrlSave.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.NVarChar,60));
			commandPostCtrlSave.Parameters["@mp_acct"].Value=strAcct;
			commandPostCtrlSave.Parameters["@mp_register"].Value=strRegister;
			commandPostCtrlSave.Parameters["@mp_accttype"].Value=strAcctType;
			commandPostCtrlSave.Parameters["@mp_postctrl"].Value=strPostCtrl;
			commandPostCtrlSave.Parameters["@mp_clerk"].Value=strClerk;
			commandPostCtrlSave.Parameters["@mp_module"].Value=strModule;
			commandPostCtrlSave.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));
			commandPostCtrlSave.Parameters["@mp_success"].Direction=ParameterDirection.Output;
			// As in the other flag methods, Open is outside the try, so a failure to open escapes
			// unwrapped.
			commandPostCtrlSave.Connection.Open();

			int result=0;
			try
			{
				commandPostCtrlSave.ExecuteNonQuery();
				// The saved flag comes back through the TinyInt output; an unset value throws
				// inside the try and is wrapped.
				result=Convert.ToInt32(commandPostCtrlSave.Parameters["@mp_success"].Value.ToString());
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				commandPostCtrlSave.Connection.Close();
			}
			return result;
		}

		#endregion
	}
}
