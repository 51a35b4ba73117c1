/*
 * Wraps a set of stored procedures for guest and group checkout, foreign-currency amount
 * conversion and automatic transfer templates, with one public method per procedure call. Every
 * method builds a fresh SqlCommand on the shared connection `con` and passes its string arguments
 * into parameters typed as Int, TinyInt or VarChar; SqlClient converts them when the command runs.
 * Scalar and non-query methods open and close `con` themselves, so `con` must be closed when they
 * are entered. DataSet methods instead hand the command to the shared `commandAdp`, which manages
 * the connection during Fill. Any failure during execution is rethrown as an ApplicationException
 * whose message is the full text of the original exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DA
{
	public partial class Cashier2006DA :IDisposable 
	{
		#region 散户结账
		
		/// <summary>
		/// Runs the date-restore procedure for one account, account type and register, and returns
		/// nothing. Each argument is a string bound to an Int or VarChar parameter, so "1024"
		/// becomes the integer 1024 at execution, while text that is not numeric fails inside
		/// ExecuteNonQuery and comes back wrapped as an ApplicationException.
		/// </summary>
		public void ModifyGstDptDateRestoreDA(string strAcct,string strAcctType,string strRegister,string strDptDate) 
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = this.con;
			cmd.CommandText = "hy2005_cashier_p_updateGstDptDate_restore";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_acct", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_accttype", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_register", SqlDbType.Int));
			// The date travels as text of at most 10 characters rather than as a date type, so its
			// format is whatever the procedure accepts.
			cmd.Parameters.Add(new SqlParameter("@mp_dptdate", SqlDbType.VarChar,10));
			
			cmd.Parameters["@mp_acct"].Value = strAcct ;
			cmd.Parameters["@mp_accttype"].Value = strAcctType ;
			cmd.Parameters["@mp_register"].Value = strRegister ;
			cmd.Parameters["@mp_dptdate"].Value = strDptDate ;
			
			// Open sits before the try, so an error while opening escapes unwrapped and no Close
			// is attempted. Open throws if `con` is already open, which is why every method in
			// this class closes it in finally.
			cmd.Connection.Open();
			try 
			{
				cmd.ExecuteNonQuery();
			} 
			catch (Exception e) 
			{
				// Only the exception text survives here: the original exception is not attached as
				// InnerException, so callers can catch only ApplicationException.
				throw new System.ApplicationException(e.ToString());
			} 
			finally 
			{
				// Closing in finally returns `con` to the closed state that the next method's Open
				// requires, even when the procedure fails.
				cmd.Connection.Close();
			}
		}
		
		/// <summary>
		/// Passes a package string of up to 60 characters and a register number to the
		/// reservation-update procedure, and returns nothing.
		/// </summary>
		public void ModifyGstPackagesDA(string strPackages,string strRegister) 
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = this.con;
			cmd.CommandText = "hy2005_cashier_p_UpdatePackageResvation";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_packages", SqlDbType.VarChar,60));
			cmd.Parameters.Add(new SqlParameter("@mp_register", SqlDbType.Int));

			cmd.Parameters["@mp_packages"].Value = strPackages ;
			cmd.Parameters["@mp_register"].Value = strRegister ;
			

			cmd.Connection.Open();
			try 
			{
				cmd.ExecuteNonQuery();
			} 
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			} 
			finally 
			{
				cmd.Connection.Close();
			}
		}
		#endregion		

		#region 远期处理

		/// <summary>
		/// Sends a foreign amount with a transaction code and register, and reads back three output
		/// parameters. The result is an array of three strings: index 0 is the converted amount,
		/// index 1 the exchange code and index 2 the rate.
		/// </summary>
		public string[] GetAmountByForeignDA(string strTransCode,string strAmount,string strRegister) 
		{
            SqlCommand cmd = new SqlCommand();
			cmd.Connection = this.con;
			cmd.CommandText = "hy2005_ar_p_getamount_forforeign";
			cmd.CommandType = CommandType.StoredProcedure;
			// The transaction code is bound as Int, so the string argument must be numeric.
			cmd.Parameters.Add(new SqlParameter("@mp_transcode", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_foreignamount", SqlDbType.VarChar,30));
			cmd.Parameters.Add(new SqlParameter("@mp_amount", SqlDbType.VarChar,30));
			cmd.Parameters.Add(new SqlParameter("@mp_ExCode", SqlDbType.VarChar,30));
			cmd.Parameters.Add(new SqlParameter("@mp_ExRate", SqlDbType.VarChar,30));
			cmd.Parameters.Add(new SqlParameter("@mp_register", SqlDbType.Int));

			cmd.Parameters["@mp_transcode"].Value = strTransCode ;
			cmd.Parameters["@mp_foreignamount"].Value = strAmount ;
			// These outputs are VarChar(30), so the procedure's values reach the caller cut to at
			// most 30 characters.
			cmd.Parameters["@mp_amount"].Direction = ParameterDirection.Output;
			cmd.Parameters["@mp_ExCode"].Direction = ParameterDirection.Output;
			cmd.Parameters["@mp_ExRate"].Direction = ParameterDirection.Output;
			cmd.Parameters["@mp_register"].Value = strRegister ;

			string strAmountChinese="";
			string strExCode = "";
			string strExRate = "";
			cmd.Connection.Open();
			try 
			{
				cmd.ExecuteNonQuery();
				// Output values are read only after ExecuteNonQuery returns. A SQL NULL arrives as
				// DBNull, whose ToString gives "", so an unset output yields an empty string
				// rather than an exception.
				strAmountChinese = cmd.Parameters["@mp_amount"].Value.ToString();
				strExCode = cmd.Parameters["@mp_ExCode"].Value.ToString();
				strExRate = cmd.Parameters["@mp_ExRate"].Value.ToString();
				
			} 
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			} 
			finally 
			{
				cmd.Connection.Close();
			}
			// The array is built in a fixed order that does not follow parameter declaration
			// order, and callers index into it by position.
			return new string[3]{strAmountChinese,strExCode,strExRate};
		}

		/// <summary>
		/// Converts in the other direction: a local amount goes in, and the foreign amount,
		/// exchange code and rate come back as outputs.
		/// </summary>
		public string[] GetAmountForeignByRmbDA(string strTransCode,string strAmount,string strRegister) 
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = this.con;
			cmd.CommandText = "hy2005_ar_p_getforeignamount_forRMB";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_transcode", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_amount", SqlDbType.VarChar,30));
			cmd.Parameters.Add(new SqlParameter("@mp_ExCode", SqlDbType.VarChar,30));
			cmd.Parameters.Add(new SqlParameter("@mp_ExRate", SqlDbType.VarChar,30));
			// This output is declared last among the VarChar parameters, yet it is returned first.
			// Procedure parameters are matched by name, so the declaration order does not affect
			// binding.
			cmd.Parameters.Add(new SqlParameter("@mp_foreignamount", SqlDbType.VarChar,30));
			cmd.Parameters.Add(new SqlParameter("@mp_register", SqlDbType.Int));

			cmd.Parameters["@mp_transcode"].Value = strTransCode ;
			cmd.Parameters["@mp_amount"].Value = strAmount ;
			cmd.Parameters["@mp_ExCode"].Direction = ParameterDirection.Output;
			cmd.Parameters["@mp_ExRate"].Direction = ParameterDirection.Output;
			cmd.Parameters["@mp_foreignamount"].Direction = ParameterDirection.Output;
			cmd.Parameters["@mp_register"].Value = strRegister ;

			string strExCode="";
			string strExRate="";
			string strForeingAmount="";
			cmd.Connection.Open();
			try 
			{
				cmd.ExecuteNonQuery();
				strExCode = cmd.Parameters["@mp_ExCode"].Value.ToString();
				strExRate = cmd.Parameters["@mp_ExRate"].Value.ToString();
				strForeingAmount = cmd.Parameters["@mp_foreignamount"].Value.ToString();
				
			} 
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			} 
			finally 
			{
				cmd.Connection.Close();
			}
			// The order here is {foreign amount, exchange code, rate}. Index 0 is the foreign
			// amount, whereas in GetAmountByForeignDA index 0 is the converted amount.
			return new string[3]{strForeingAmount,strExCode,strExRate};
		}
		#endregion

		#region 散户转免费房
		/// <summary>
		/// 得到免费房账的账户状态
		/// </summary>
		/// <param name="strCode">免费房账的账户代码</param>
		/// <returns>账户状态</returns>
		public string GetValueFromSystemInforDA(string strCode)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = this.con;
			cmd.CommandText = "hy2005_Cashier_P_GetValueFromSystemInfor";
			cmd.CommandType = CommandType.StoredProcedure;
			// The code is limited to 30 characters.
			cmd.Parameters.Add(new SqlParameter("@mp_code", SqlDbType.VarChar,30));
		
			cmd.Parameters["@mp_code"].Value = strCode;
			string status = "";
			cmd.Connection.Open();
			try 
			{
				// ExecuteScalar returns the first column of the first row. If there are no rows it
				// returns null, and ToString then throws a NullReferenceException, which the catch
				// turns into an ApplicationException. A NULL column returns DBNull, which becomes
				// "".
				status = cmd.ExecuteScalar().ToString();
			} 
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			} 
			finally 
			{
				cmd.Connection.Close();
			}
			return status;
		}
		/// <summary>
		/// 判断账户是否保密账户
		/// </summary>
		/// <param name="strAcct">账户代码</param>
		/// <returns>是 或 否</returns>
		public string GetIfSecretAcctDA(string strAcct)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = this.con;
			cmd.CommandText = "hy2005_Cashier_P_GetIfSecretAcct";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_acct", SqlDbType.Int));
		
			// The account string is bound to an Int parameter, so a non-numeric account fails at
			// execution. The flag comes back as text through the same scalar path as above.
			cmd.Parameters["@mp_acct"].Value = strAcct;
			string vipstatus = "";
			cmd.Connection.Open();
			try 
			{
				vipstatus = cmd.ExecuteScalar().ToString();
			} 
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			} 
			finally 
			{
				cmd.Connection.Close();
			}
			return vipstatus;
		}
		#endregion
		
		#region 团队后结

		/// <summary>
		/// 更新账户TRANSLOG表
		/// </summary>
		/// <param name="strAcctList">账户代码</param>
		/// <returns>状态标志</returns>
		public string GrpQianDanSaveFolioDA(string strAcctList,string strAcctType,string strCode,string strDescp,
			string strTxToRegister,string strTxToGrpAcct,string strTxToCompanyAcct,string strTxToArAcct, 
			string strTxToMemCardNo,string strTxToFolio,string strTxType,string strTotalComm,
			string strClerk,string strModule,string strRegisterList)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = this.con;
			cmd.CommandText = "hy2005_cashier_p_folio_batchsave";
			cmd.CommandType = CommandType.StoredProcedure;
			// The account list and the register list are each one delimited string of up to 4000
			// characters. How the values are separated is decided by the procedure, not by this
			// code, so the caller must match the procedure's format.
			cmd.Parameters.Add(new SqlParameter("@mp_acctlist", SqlDbType.VarChar,4000));
            cmd.Parameters.Add(new SqlParameter("@mp_accttype", SqlDbType.TinyInt));
			// The code and folio selector parameters take a single character each.
			cmd.Parameters.Add(new SqlParameter("@mp_code", SqlDbType.VarChar,1));
			cmd.Parameters.Add(new SqlParameter("@mp_descp", SqlDbType.VarChar,60));
			cmd.Parameters.Add(new SqlParameter("@mp_TxToRegister", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_TxToGrpacct", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_TxToCompanyacct", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_TxToAracct", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_TxToMemCardNo", SqlDbType.VarChar,10));
			cmd.Parameters.Add(new SqlParameter("@mp_TxToFolio", SqlDbType.VarChar,1));
			// The transaction type is a TinyInt, so its string must parse to a value from 0 to
			// 255.
			cmd.Parameters.Add(new SqlParameter("@mp_TxType", SqlDbType.TinyInt));
			cmd.Parameters.Add(new SqlParameter("@mp_TotalComm", SqlDbType.VarChar,30));
			cmd.Parameters.Add(new SqlParameter("@mp_clerk", SqlDbType.VarChar,5));
			cmd.Parameters.Add(new SqlParameter("@mp_module", SqlDbType.NVarChar,60));
            // The success flag is an output-only TinyInt. It is added before the register list,
            // but the order is irrelevant because the procedure matches parameters by name.
            cmd.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt));
			cmd.Parameters.Add(new SqlParameter("@mp_registerlist", SqlDbType.VarChar,4000));
			
			cmd.Parameters["@mp_acctlist"].Value = strAcctList ;
			cmd.Parameters["@mp_accttype"].Value = strAcctType ;
			cmd.Parameters["@mp_code"].Value = strCode ;
			cmd.Parameters["@mp_descp"].Value = strDescp ;
			cmd.Parameters["@mp_TxToRegister"].Value = strTxToRegister ;
			cmd.Parameters["@mp_TxToGrpacct"].Value = strTxToGrpAcct ;
			cmd.Parameters["@mp_TxToCompanyacct"].Value = strTxToCompanyAcct ;
			cmd.Parameters["@mp_TxToAracct"].Value = strTxToArAcct ;
			cmd.Parameters["@mp_TxToMemCardNo"].Value = strTxToMemCardNo ;
			cmd.Parameters["@mp_TxToFolio"].Value = strTxToFolio ;
			cmd.Parameters["@mp_TxType"].Value = strTxType ;
			cmd.Parameters["@mp_TotalComm"].Value = strTotalComm ;
			cmd.Parameters["@mp_clerk"].Value = strClerk ;
			cmd.Parameters["@mp_module"].Value = strModule ;
			cmd.Parameters["@mp_success"].Direction = ParameterDirection.Output;
			cmd.Parameters["@mp_registerlist"].Value = strRegisterList ;
			// The flag starts as "0". If the procedure leaves the output NULL, the read below sets
			// the flag to "".
			string flag="0";
			cmd.Connection.Open();
			try 
			{
				cmd.ExecuteNonQuery();
				// The flag is read only after a successful execution. On failure the catch throws
				// instead, so the caller never receives a flag from a failed call.
				flag = cmd.Parameters["@mp_success"].Value.ToString();
			} 
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			} 
			finally 
			{
				cmd.Connection.Close();
			}
			return flag;	
		}

		/// <summary>
		/// 更新账户TRANSLOG表
		/// </summary>
		/// <param name="strAcctList">账户代码</param>
		/// <returns>状态标志</returns>
		public string GrpQianDanSaveFolioNewDA(string strAcctList,string strAcctType,string strCode,string strDescp,
			string strTxToRegister,string strTxToGrpAcct,string strTxToCompanyAcct,string strTxToArAcct, 
			string strTxToMemCardNo,string strTxToFolio,string strTxType,string strTotalComm,
			string strClerk,string strModule,string strRegisterList,string strGrpAcct)
		{
			// Calls the same batch-save procedure as GrpQianDanSaveFolioDA, with every parameter
			// identical, plus one extra Int group account.
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = this.con;
			cmd.CommandText = "hy2005_cashier_p_folio_batchsave";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_acctlist", SqlDbType.VarChar,4000));
            cmd.Parameters.Add(new SqlParameter("@mp_accttype", SqlDbType.TinyInt));
			cmd.Parameters.Add(new SqlParameter("@mp_code", SqlDbType.VarChar,1));
			cmd.Parameters.Add(new SqlParameter("@mp_descp", SqlDbType.VarChar,60));
			cmd.Parameters.Add(new SqlParameter("@mp_TxToRegister", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_TxToGrpacct", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_TxToCompanyacct", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_TxToAracct", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_TxToMemCardNo", SqlDbType.VarChar,10));
			cmd.Parameters.Add(new SqlParameter("@mp_TxToFolio", SqlDbType.VarChar,1));
			cmd.Parameters.Add(new SqlParameter("@mp_TxType", SqlDbType.TinyInt));
			cmd.Parameters.Add(new SqlParameter("@mp_TotalComm", SqlDbType.VarChar,30));
			cmd.Parameters.Add(new SqlParameter("@mp_clerk", SqlDbType.VarChar,5));
			cmd.Parameters.Add(new SqlParameter("@mp_module", SqlDbType.NVarChar,60));
            cmd.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt));
			cmd.Parameters.Add(new SqlParameter("@mp_registerlist", SqlDbType.VarChar,4000));
			// This is the only parameter that differs from the shorter overload. The procedure
			// therefore has to accept @mp_GrpAcct for this call to succeed.
			cmd.Parameters.Add(new SqlParameter("@mp_GrpAcct", SqlDbType.Int));
			
			cmd.Parameters["@mp_acctlist"].Value = strAcctList ;
			cmd.Parameters["@mp_accttype"].Value = strAcctType ;
			cmd.Parameters["@mp_code"].Value = strCode ;
			cmd.Parameters["@mp_descp"].Value = strDescp ;
			cmd.Parameters["@mp_TxToRegister"].Value = strTxToRegister ;
			cmd.Parameters["@mp_TxToGrpacct"].Value = strTxToGrpAcct ;
			cmd.Parameters["@mp_TxToCompanyacct"].Value = strTxToCompanyAcct ;
			cmd.Parameters["@mp_TxToAracct"].Value = strTxToArAcct ;
			cmd.Parameters["@mp_TxToMemCardNo"].Value = strTxToMemCardNo ;
			cmd.Parameters["@mp_TxToFolio"].Value = strTxToFolio ;
			cmd.Parameters["@mp_TxType"].Value = strTxType ;
			cmd.Parameters["@mp_TotalComm"].Value = strTotalComm ;
			cmd.Parameters["@mp_clerk"].Value = strClerk ;
			cmd.Parameters["@mp_module"].Value = strModule ;
			cmd.Parameters["@mp_success"].Direction = ParameterDirection.Output;
			cmd.Parameters["@mp_registerlist"].Value = strRegisterList ;
			cmd.Parameters["@mp_GrpAcct"].Value = strGrpAcct ;
			string flag="0";
			cmd.Connection.Open();
			try 
			{
				cmd.ExecuteNonQuery();
				flag = cmd.Parameters["@mp_success"].Value.ToString();
			} 
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			} 
			finally 
			{
				cmd.Connection.Close();
			}
			return flag;	
		}

		/// <summary>
		/// 更新账户TRANSLOG表
		/// </summary>
		/// <param name="strAcctList">账户代码</param>
		/// <returns>状态标志</returns>
		public string GrpQianDanSavePostCtrlDA(string strAcctList,string strRegisterList,
			string strAcctType,string strPostCtrl,string strClerk,string strModule)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = this.con;
			// Saves one post-control string for a whole list of accounts and registers in a single
			// procedure call, and returns its success flag as text.
			cmd.CommandText = "hy2005_cashier_p_postctrl_batchsave";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_acctlist", SqlDbType.VarChar,4000));
			cmd.Parameters.Add(new SqlParameter("@mp_registerlist", SqlDbType.VarChar,4000));
            cmd.Parameters.Add(new SqlParameter("@mp_accttype", SqlDbType.TinyInt));
			// The post-control string may be up to 301 characters.
			cmd.Parameters.Add(new SqlParameter("@mp_postctrl", SqlDbType.VarChar,301));
			cmd.Parameters.Add(new SqlParameter("@mp_clerk", SqlDbType.VarChar,5));
			cmd.Parameters.Add(new SqlParameter("@mp_module", SqlDbType.NVarChar,60));
            cmd.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt)); //1 OK 0 ERR

			cmd.Parameters["@mp_acctlist"].Value = strAcctList ;
			cmd.Parameters["@mp_registerlist"].Value = strRegisterList ;
			cmd.Parameters["@mp_accttype"].Value = strAcctType ;
			cmd.Parameters["@mp_postctrl"].Value = strPostCtrl ;
			cmd.Parameters["@mp_clerk"].Value = strClerk ;
			cmd.Parameters["@mp_module"].Value = strModule ;
			cmd.Parameters["@mp_success"].Direction = ParameterDirection.Output;
			string flag="0";
			cmd.Connection.Open();
			try 
			{
				cmd.ExecuteNonQuery();
				// The TinyInt output is converted with ToString, so the caller compares against
				// the strings "1" and "0", not against numbers.
				flag = cmd.Parameters["@mp_success"].Value.ToString();
			} 
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			} 
			finally 
			{
				cmd.Connection.Close();
			}
			return flag;	
		}

		/// <summary>
		/// 返回散客账和离店日期
		/// </summary>
		/// <param name="strGrpAcct">团体账号</param>
		/// <returns>账号和离店日期集合</returns>
		public DataSet GetGstListByGrpAcctDA(string strGrpAcct)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection= this.con;
			cmd.CommandText ="hy2005_cashier_p_GetGstListByGrpAcct";
			cmd.CommandType =CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_grpacct", SqlDbType.Int));
			cmd.Parameters["@mp_grpacct"].Value= strGrpAcct;
			DataSet ds = new DataSet();
			// The shared adapter's SelectCommand is replaced on every DataSet call in this class,
			// so it always holds the most recent query. Two calls running at once on the same
			// instance would interfere with each other.
			this.commandAdp.SelectCommand = cmd;
			try 
			{
				// Fill opens `con` if it is closed and closes it again afterwards, so no explicit
				// Open or Close is needed here. Each result set becomes one table, named Table,
				// Table1 and so on.
				this.commandAdp.Fill(ds);				
			}
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			}
			// When the procedure returns no rows, the DataSet still has its table, just with zero
			// rows. Callers should check Rows.Count rather than testing for null.
			return ds;
		}

		/// <summary>
		/// 团体账离店操作
		/// </summary>
		/// <param name="strAcct">团体账号</param>
		/// <param name="strClerk">操作员帐号</param>
		/// <returns>状态标志</returns>
		public string GrpAcctCloseAccountDA(string strAcct,string strClerk)
		{
			// Runs the group-leave procedure for one group account and returns the TinyInt success
			// output as a string.
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = this.con;
			cmd.CommandText = "hy2005_cashier_p_grp_leave";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_acct", SqlDbType.Int));
			// The clerk parameter here is VarChar(4), while the batch-save methods use VarChar(5).
			// A five-character clerk code is therefore cut to four characters by SqlParameter in
			// this call.
			cmd.Parameters.Add(new SqlParameter("@mp_clerk", SqlDbType.VarChar,4));
			cmd.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt));
			
			cmd.Parameters["@mp_acct"].Value = strAcct ;
			cmd.Parameters["@mp_clerk"].Value = strClerk ;
			cmd.Parameters["@mp_success"].Direction = ParameterDirection.Output;
			string flag="0";
			cmd.Connection.Open();
			try 
			{
				cmd.ExecuteNonQuery();
				flag = cmd.Parameters["@mp_success"].Value.ToString();
			} 
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			} 
			finally 
			{
				cmd.Connection.Close();
			}
			return flag;			
		}
		#endregion

		#region 自动转账

		/// <summary>
		///	获得转账模板代码及类型，如果是"全部",返回代码为""，类型为"all"
		/// </summary>
		/// <returns>0--codes 1--types</returns>
		public DataSet GetPostCtrlTemplateNewDA(string strType)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection= this.con;
			cmd.CommandText ="hy2005_Cashier_P_GetPostCtrlTemplateNew";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_type", SqlDbType.TinyInt));
			// The type string is bound as TinyInt, so it must be numeric from 0 to 255.
			cmd.Parameters["@mp_type"].Value= strType;
			this.commandAdp.SelectCommand = cmd;

			DataSet ds = new DataSet();
			try 
			{
				this.commandAdp.Fill(ds);				
			}
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			}
			return ds;
		}

		/// <summary>
		///	通过后付转账模板代码及类别返回其运算域
		/// </summary>
		/// <returns>返回其运算域关系集合</returns>
		public DataSet GetPostTemplateDetailFolioListByCodeNewDA(string strCode,string strType)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection= this.con;
			cmd.CommandText ="hy2005_Cashier_P_GetPostTemplateDetailFolioListByCodeNew";
			cmd.CommandType = CommandType.StoredProcedure;
			// Template codes are at most three characters, here and in the other template methods.
			cmd.Parameters.Add(new SqlParameter("@mp_Code", SqlDbType.VarChar, 3));
			cmd.Parameters.Add(new SqlParameter("@mp_type", SqlDbType.TinyInt));
		
			cmd.Parameters["@mp_Code"].Value = strCode;
			cmd.Parameters["@mp_type"].Value = strType;
			this.commandAdp.SelectCommand = cmd;

			DataSet ds = new DataSet();
			try 
			{
				this.commandAdp.Fill(ds);				
			}
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			}
			return ds;
		}

		/// <summary>
		///	用后付转账模板及账号，返回后付转账模板与账户代码表里的流水帐代码
		/// </summary>
		/// <returns>返回取得的转账模板代码</returns>
		public DataSet GetFolioCodeByTempletAndAcctDA(string strAcct,string strAcctType,string strRegister,string strTplCode,string strTplType) 
		{
			// Takes five identifiers, binds the template code as VarChar(3) and the rest as Int,
			// and returns the procedure's result sets as a DataSet through the shared adapter.
			SqlCommand cmd = new SqlCommand();
			cmd.Connection= this.con;
			cmd.CommandText ="hy2005_Cashier_P_GetFolioCodeByTempletAndAcct";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_Acct", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_AcctType",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_Register",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_TplCode",SqlDbType.VarChar , 3));
			cmd.Parameters.Add(new SqlParameter("@mp_TplType",SqlDbType.Int));
			
			cmd.Parameters["@mp_Acct"].Value = strAcct;
			cmd.Parameters["@mp_AcctType"].Value = strAcctType;
			cmd.Parameters["@mp_Register"].Value = strRegister;
			cmd.Parameters["@mp_TplCode"].Value = strTplCode;
			cmd.Parameters["@mp_TplType"].Value = strTplType;
			this.commandAdp.SelectCommand = cmd;
			DataSet ds = new DataSet();
			try 
			{
				this.commandAdp.Fill(ds);				
			}
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			}
			return ds;
		}

		/// <summary>
		/// Returns one scalar for a template code and type. No rows raises the wrapped null error
		/// described above; a NULL value gives "".
		/// </summary>
		public string GetPostCtrlArrayForTempleteNewDA(string strCode,string strType) 
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = this.con;
			cmd.CommandText = "hy2005_cashier_p_GetPostCtrlTemplateByCodeNew";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_code", SqlDbType.VarChar,3));
			cmd.Parameters.Add(new SqlParameter("@mp_type", SqlDbType.TinyInt));
			cmd.Parameters["@mp_code"].Value = strCode;
			cmd.Parameters["@mp_type"].Value = strType;
			string ftplcode = "";
			cmd.Connection.Open();
			try 
			{
				// The result is converted to text as it is, with no trimming.
				ftplcode = cmd.ExecuteScalar().ToString();
			} 
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			} 
			finally 
			{
				cmd.Connection.Close();
			}
			return ftplcode;
		}

		/// <summary>
		/// 通过代码取得付款方式
		/// </summary>
		/// <param name="strGrpAcct">账号</param>
		/// <returns>返回散户结账付款方式</returns>
		public string GetGstPayMethodOnGrpByGrpAcctDA(string strGrpAcct)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = this.con;
			cmd.CommandText = "hy2005_cashier_p_GetGstPayMethodOnGrpByGrpAcct";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_acct", SqlDbType.Int));
			cmd.Parameters["@mp_acct"].Value = strGrpAcct;
			string gstMethod = "";
			cmd.Connection.Open();
			try 
			{
				// Returns the pay method for a group account through the same ExecuteScalar path,
				// so an unknown account with no rows fails rather than returning "".
				gstMethod = cmd.ExecuteScalar().ToString();
			} 
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			} 
			finally 
			{
				cmd.Connection.Close();
			}
			return gstMethod;
		}

		/// <summary>
		/// 通过账号取得某个主账下第一个散户账的账号,用于取得所有账户共用的120帐
		/// </summary>
		/// <param name="strGrpAcct">账号</param>
		/// <returns>返回主帐下第一个散户账账号</returns>
		public string[] GetTopGstFromGrpByGrpAcctDA(string strGrpAcct)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = this.con;
			cmd.CommandText = "hy2005_cashier_p_GetTopOneGstInforFromGrp";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_GrpAcct", SqlDbType.Int));
			// Three outputs carry the guest account, its register and its post-control string back
			// from the procedure. The group account is the only input.
			cmd.Parameters.Add(new SqlParameter("@mp_GstAcct", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_Register", SqlDbType.Int));
			// This output holds up to 299 characters, against 301 for the post-control input in
			// GrpQianDanSavePostCtrlDA.
			cmd.Parameters.Add(new SqlParameter("@mp_PostCtrl", SqlDbType.VarChar,299));
			cmd.Parameters["@mp_GrpAcct"].Value = strGrpAcct;
			cmd.Parameters["@mp_GstAcct"].Direction = ParameterDirection.Output;
			cmd.Parameters["@mp_Register"].Direction = ParameterDirection.Output;
			cmd.Parameters["@mp_PostCtrl"].Direction = ParameterDirection.Output;
			string gstAcct = "";
			string gstRegister="" ;
			string gstPostCtrl="" ;
			cmd.Connection.Open();
			try 
			{
				cmd.ExecuteNonQuery();
                // Each output is trimmed after conversion, so padding from fixed-width columns is
                // removed. A NULL output becomes "".
                gstAcct = cmd.Parameters["@mp_GstAcct"].Value.ToString().Trim();
                gstRegister = cmd.Parameters["@mp_Register"].Value.ToString().Trim();
				gstPostCtrl = cmd.Parameters["@mp_PostCtrl"].Value.ToString().Trim();
			} 
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			} 
			finally 
			{
				cmd.Connection.Close();
			}
			// Results are returned positionally: 0 is the guest account, 1 the register and 2 the
			// post-control string. When the group has no guest, the procedure's NULL outputs give
			// three empty strings.
			return new string[3]{gstAcct,gstRegister,gstPostCtrl};
		}

		/// <summary>
		/// 通过账户类型，账户号及操作站编号，查询账户添加时所带出的后付转账表内容，得到用此参数表示的共有类型转账码
		/// </summary>
		/// <param name="strAcct">账户号</param>
		/// <param name="strAcctType">账号类型</param>
		/// <param name="strRegister">操作站号</param>
		/// <returns>共有类型后付转账码</returns>
		public string GetParamByTransGstAcctDA(string strAcct,string strAcctType,string strRegister) 
		{
			// Looks up one value for an account, account type and register, and returns it as
			// text.
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = this.con;
			cmd.CommandText = "hy2005_cashier_p_getparambytrans";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_acct", SqlDbType.Int));
			// The account type is a TinyInt here, while ModifyGstDptDateRestoreDA binds the same
			// kind of value as Int. Either way the string must parse within that type's range.
			cmd.Parameters.Add(new SqlParameter("@mp_accttype", SqlDbType.TinyInt));
			cmd.Parameters.Add(new SqlParameter("@mp_register", SqlDbType.Int));
			cmd.Parameters["@mp_acct"].Value = strAcct;
			cmd.Parameters["@mp_accttype"].Value = strAcctType;
			cmd.Parameters["@mp_register"].Value = strRegister;
			string xfzdmb = "";
			cmd.Connection.Open();
			try 
			{
				xfzdmb = cmd.ExecuteScalar().ToString();
				// A scalar result of 0 is treated as "nothing found": for example, an integer 0
				// becomes "0" after ToString and is then turned into "". Callers therefore test
				// for an empty string, never for "0".
				if (xfzdmb == "0") xfzdmb = "";
			} 
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			} 
			finally 
			{
				cmd.Connection.Close();
			}
			return xfzdmb;
		}

		/// <summary>
		/// 查询后付转账表，查询出账户类型和账号条件下非停用状态的共有类型后付转账表示代码
		/// </summary>
		/// <param name="strAcct">账户号</param>
		/// <param name="strAcctType">账号类型</param>
		/// <returns>共有类型后付转账表记录集合</returns>
		public DataSet GetTransFolioListForAutoTransDA(string strAcct,string strAcctType)
		{
			// Fetches the automatic-transfer rows for one account and type into a DataSet, using
			// the shared adapter.
			SqlCommand cmd = new SqlCommand();
			cmd.Connection= this.con;
			cmd.CommandText ="hy2005_cashier_p_GetAutoTransFolioList";
			cmd.CommandType =CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_Acct", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_AcctType", SqlDbType.TinyInt));
			cmd.Parameters["@mp_Acct"].Value= strAcct;
			cmd.Parameters["@mp_AcctType"].Value= strAcctType;
			this.commandAdp.SelectCommand = cmd;
			DataSet ds = new DataSet();
			try 
			{
				// As with the other DataSet methods, the adapter opens and closes the connection
				// itself, and any error reaches the caller as an ApplicationException carrying the
				// original text.
				this.commandAdp.Fill(ds);				
			}
			catch (Exception e) 
			{
				throw new System.ApplicationException(e.ToString());
			}
			return ds;
		}
		#endregion
	}
}
