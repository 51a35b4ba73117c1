/*
 * Runs the cashier's stored procedures for clerk audit detail, cancellation reasons, special
 * accounts, hand-written receipt references, server time, temporary room-fee cleanup and card
 * discounts and gift vouchers. Each method builds its own SqlCommand on the instance's shared
 * connection con. Row-returning calls set the command as SelectCommand of the shared adapter
 * commandAdp and Fill a new DataSet, which lets the adapter open and close con. Writes and scalar
 * reads open con before their try and close it in finally, so con must be closed when they are
 * called. String arguments go unchanged into typed parameters, and any failure inside the try
 * reaches the caller as an ApplicationException holding the original exception's full text.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DA
{
	public partial class Cashier2006DA:IDisposable
	{
		/// <summary>
		/// Picks one of two procedures by nProcedureType and returns what Fill reads. The tests
		/// pass 1 with a clerk filter to get one row per transaction. They pass 2 with a list of
		/// transaction codes and read an amount for each code.
		/// </summary>
		public DataSet GetClerkDetailDA(int nProcedureType, string strTranCodeList, string strStartDate, string strEndDate, string strClerk, string strIsMemo)
		{
			SqlCommand comm = new SqlCommand();
			// 1 selects the detail procedure. 2 and every other value, including 0 or negatives,
			// fall to the transcode procedure, so an unknown type never fails here.
			switch (nProcedureType)
			{
				case 1:
					comm.CommandText="hy2005_cashier_p_shenji_gettrans_detail";
					break;
				case 2:
					comm.CommandText="hy2005_cashier_p_shenji_gettrans_transcode";
					break;
				default:
					comm.CommandText="hy2005_cashier_p_shenji_gettrans_transcode";
					break;
			}

			comm.Connection=this.con;
			comm.CommandType=CommandType.StoredProcedure;
			// All parameters are declared before any value is set, because values are assigned by
			// name through the indexer and the name must already exist in the collection.
			comm.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
			comm.Parameters.Add(new SqlParameter("@mp_settled",SqlDbType.VarChar,10));
			comm.Parameters.Add(new SqlParameter("@mp_trancodelist",SqlDbType.VarChar,3000));
			comm.Parameters.Add(new SqlParameter("@mp_startdate",SqlDbType.VarChar,20));
			comm.Parameters.Add(new SqlParameter("@mp_enddate",SqlDbType.VarChar,20));
			comm.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,200));
			comm.Parameters.Add(new SqlParameter("@mp_ismemo",SqlDbType.TinyInt));
			// The account type and the settled string are the same on every call, so a caller
			// cannot change them. The string "3" is converted to TinyInt when the command runs.
			comm.Parameters["@mp_accttype"].Value="3";
			comm.Parameters["@mp_settled"].Value="1110101";
			// Strings longer than the declared sizes (3000 for the code list, 20 for each date,
			// 200 for the clerk) are cut to that size when sent.
			comm.Parameters["@mp_trancodelist"].Value=strTranCodeList;
			comm.Parameters["@mp_startdate"].Value=strStartDate;
			comm.Parameters["@mp_enddate"].Value=strEndDate;
			comm.Parameters["@mp_clerk"].Value=strClerk;
			// strIsMemo must read as a number from 0 to 255 for the TinyInt; the tests pass "0".
			// Other text fails to convert inside Fill and reaches the caller as an
			// ApplicationException.
			comm.Parameters["@mp_ismemo"].Value=strIsMemo;
	
			// The adapter belongs to the instance, so this replaces whatever command the previous
			// query left on it. Calls on one instance therefore run one at a time.
			this.commandAdp.SelectCommand=comm;
			DataSet dataset=new DataSet();
			try
			{
				// Fill opens con if it is closed and closes it again afterwards. Each result set
				// the procedure returns becomes one table, and callers read Tables[0].
				this.commandAdp.Fill(dataset);
			}
			catch(Exception ex)
			{
				// ex.ToString() puts the original type name, message and stack trace into the new
				// message. The original is not kept as InnerException, so callers can inspect only
				// the text, as the tests do.
				throw new ApplicationException(ex.ToString());
			}
			return dataset;
		}
		/// <summary>
        /// 获取退款原因
		/// </summary>
		/// <param name="strType"> 1 为退零钱,空为全部</param>
		public DataSet GetCancelationReasonDA(string strType)
		{
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_GetCancelationReason";
			comm.CommandType=CommandType.StoredProcedure;
			comm.Parameters.Add(new SqlParameter("@mp_type",SqlDbType.TinyInt));
			// The test is for "" exactly. An empty string becomes DBNull.Value, which the tests
			// expect to list reasons of every type. Any other text, spaces included, is sent for
			// TinyInt conversion. The cast to object lets both branches of ?: share one type.
			comm.Parameters["@mp_type"].Value=strType==""?(object)DBNull.Value:strType;
		
			this.commandAdp.SelectCommand=comm;
			DataSet dataset=new DataSet();
			try
			{
				this.commandAdp.Fill(dataset);
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return dataset;
		}
		/// <summary>
		/// 获取特殊帐户列表
		/// </summary>
		/// <param name="strNoPost"> 1 为只显示未入账的，0或空则显示全部</param>
		/// <param name="strPageNumber"> 当前页码</param>
		/// <param name="strPageRows"> 每页显示记录数</param>
		public DataSet GetSpecialListDA(	string strTaNo,
											string strChnName,
											string strContact,
											string strOrgDate1,
											string strOrgDate2,
											string strStatus,
											string strAcct,
											string strPhone,
											string strClerk,
											string strTop,
											string strNoPost,
			                                //2007-8-25添加分页功能
											string strPageNumber,
			                                string strPageRows)
		{
			// Builds the paged special-account search. Every filter is passed through unchanged
			// except nopost, and the result is the page the procedure returns.
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_getspeciallistNew";
			comm.CommandType=CommandType.StoredProcedure;

			comm.Parameters.Add(new SqlParameter("@mp_TaNo",SqlDbType.VarChar,30));
			comm.Parameters.Add(new SqlParameter("@mp_ChnName",SqlDbType.VarChar,100));
			comm.Parameters.Add(new SqlParameter("@mp_contact",SqlDbType.VarChar,60));
			comm.Parameters.Add(new SqlParameter("@mp_orgdate1",SqlDbType.VarChar,20));
			comm.Parameters.Add(new SqlParameter("@mp_orgdate2",SqlDbType.VarChar,20));
			comm.Parameters.Add(new SqlParameter("@mp_status",SqlDbType.VarChar,10));
			comm.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.VarChar,20));
			comm.Parameters.Add(new SqlParameter("@mp_phone",SqlDbType.VarChar,30));
			// The clerk filter is five characters wide, narrower than the 200 in GetClerkDetailDA,
			// so longer clerk codes are cut.
			comm.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			// @mp_top is an Int filled from a string, so strTop must be numeric; the tests pass
			// "0".
			comm.Parameters.Add(new SqlParameter("@mp_top",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_nopost",SqlDbType.TinyInt));
			//2007-8-25 添加参数（pageNumber 页码，pageRows 行数）

			comm.Parameters.Add(new SqlParameter("@mp_pageNumber",SqlDbType.Int));
			// Page number and page size are both Int. The tests expect page 2 with one row per
			// page to return one of two matching accounts, and page 1 with ten rows to return
			// both, so pages count from 1.
			comm.Parameters.Add(new SqlParameter("@mp_pageRows",SqlDbType.Int));





			comm.Parameters["@mp_TaNo"].Value=strTaNo;
			comm.Parameters["@mp_ChnName"].Value=strChnName;
			comm.Parameters["@mp_contact"].Value=strContact;
			comm.Parameters["@mp_orgdate1"].Value= strOrgDate1; 
			comm.Parameters["@mp_orgdate2"].Value= strOrgDate2;
			comm.Parameters["@mp_status"].Value=strStatus;
			comm.Parameters["@mp_acct"].Value=strAcct;
			comm.Parameters["@mp_phone"].Value=strPhone;
			comm.Parameters["@mp_clerk"].Value=strClerk;
			comm.Parameters["@mp_top"].Value=strTop;
			// An empty nopost becomes "0", so the TinyInt never receives an empty string. Any
			// other value, such as "1", is passed on as given.
			comm.Parameters["@mp_nopost"].Value=(strNoPost=="")?"0":strNoPost;
			//2007-8-25添加分页功能
			comm.Parameters["@mp_pageNumber"].Value= strPageNumber;
			comm.Parameters["@mp_pageRows"].Value=strPageRows;
		
			this.commandAdp.SelectCommand=comm;
			DataSet dataset=new DataSet();
			try
			{
				this.commandAdp.Fill(dataset);
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return dataset;
		
		}
		/// <summary>
		/// 特殊账户暂停或恢复
		/// </summary>
		/// <param name="strAcct"> 特殊帐户号</param>
		/// <param name="strClerk"> 操作人</param>
		/// <param name="strModule"> 操作备注（可以加上操作机器IP）</param>
		public string SpecialAcctCancelOrResumeDA(string strAcct,string strClerk,string strModule)
		{
			// Has the same shape as the freeze and delete calls below. The account goes in as an
			// Int, and the procedure's answer comes back through the TinyInt output @mp_success.
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_specialacct_cancelorResume";
			comm.CommandType=CommandType.StoredProcedure;
	
			comm.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			comm.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.NVarChar,60));
			comm.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));
			
			comm.Parameters["@mp_acct"].Value=strAcct;		
			comm.Parameters["@mp_clerk"].Value=strClerk;		
			comm.Parameters["@mp_module"].Value=strModule;
			// Only @mp_success is an output parameter. Its value can be read once ExecuteNonQuery
			// has returned.
			comm.Parameters["@mp_success"].Direction=ParameterDirection.Output;
			// Open comes before the try, so a failure to open is not wrapped and reaches the
			// caller as the provider's own exception. A con that is already open also makes this
			// call throw.
			comm.Connection.Open();
			try
			{
			    comm.ExecuteNonQuery();
			    // The output is turned into a trimmed string, for example 1 becomes "1". A NULL
			    // output gives "", because DBNull converts to an empty string.
			    return comm.Parameters["@mp_success"].Value.ToString().Trim();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				// Closing in finally happens after the return value has been read. The result is
				// kept, and con is closed for the next call even when the procedure fails.
				comm.Connection.Close();
			}
		}
		/// <summary>
		/// 特殊账户冻结或解冻
		/// </summary>
		public string SpecialAcctFrozeOrDefrozeDA(string strAcct,string strClerk,string strModule)
		{
			// Same pattern as the cancel-or-resume call, with a different procedure. The tests
			// expect "1" on success and read the state back from the frozen column of
			// GetSpecialListDA.
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_specialacct_frozeordefroze";
			comm.CommandType=CommandType.StoredProcedure;
	
			comm.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			comm.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.NVarChar,60));
			comm.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));
			
			comm.Parameters["@mp_acct"].Value=strAcct;		
			comm.Parameters["@mp_clerk"].Value=strClerk;		
			comm.Parameters["@mp_module"].Value=strModule;
			comm.Parameters["@mp_success"].Direction=ParameterDirection.Output;
			comm.Connection.Open();
			try
			{
			    comm.ExecuteNonQuery();
			    return comm.Parameters["@mp_success"].Value.ToString().Trim();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				comm.Connection.Close();
			}
		}
		/// <summary>
		/// 特殊账户删除
		/// </summary>
		public string SpecialAcctDeleteDA(string strAcct,string strClerk,string strModule)
		{
			// Returns the procedure's output as "0" or "1". The tests expect "0" for a special
			// account that has a posting and "1" for one without.
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_specialacct_delete";
			comm.CommandType=CommandType.StoredProcedure;
	
			comm.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			comm.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.NVarChar,60));
			comm.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));
			
			comm.Parameters["@mp_acct"].Value=strAcct;		
			comm.Parameters["@mp_clerk"].Value=strClerk;		
			comm.Parameters["@mp_module"].Value=strModule;
			comm.Parameters["@mp_success"].Direction=ParameterDirection.Output;
			comm.Connection.Open();
			try
			{
			    comm.ExecuteNonQuery();
			    return comm.Parameters["@mp_success"].Value.ToString().Trim();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				comm.Connection.Close();
			}
		}





		/// <summary>
		/// 特殊账务状态DataSet
		/// </summary>
		public DataSet GetSpecialAcctTypeDA()
		{
			// Takes no parameters and returns the special-account type rows as Fill reads them.
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_GetSpecialAcctType";
			comm.CommandType=CommandType.StoredProcedure;
		
			this.commandAdp.SelectCommand=comm;
			DataSet dataset=new DataSet();
			try
			{
				this.commandAdp.Fill(dataset);
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return dataset;
		}
		/// <summary>
		/// 在收据中写手工单号
		/// </summary>
		public void ModifyHandReferForReceiptDA(string strInvoice,string strHandRefer)
		{
			// The receipt number must be numeric for the Int parameter. References longer than 15
			// characters are cut.
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_ModifyHandReferForReceipt";
			comm.CommandType=CommandType.StoredProcedure;
			comm.Parameters.Add(new SqlParameter("@mp_invoice",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_handrefer",SqlDbType.VarChar,15));
	
			comm.Parameters["@mp_invoice"].Value=strInvoice;
			comm.Parameters["@mp_handrefer"].Value=strHandRefer;
			comm.Connection.Open();
			try
			{
			    comm.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				comm.Connection.Close();
			}
		
		}
		/// <summary>
		/// 2006-11-3根据搜索条件返回记录
		/// </summary>
		/// <param name="strPageNum">当前页面</param>
		/// <param name="strPageRows">每页记录数</param>
		public DataSet GetAcctListByFastSearchMenuDA(string strSql,string strPageNum,string strPageRows)
		{
			
			// Sends the search text and a page to the fast-search procedure. The tests pass part
			// of an account name and get that account back in the acct column of the first row.
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_GetAcctListByFastSearch";
			comm.CommandType=CommandType.StoredProcedure;
			comm.Parameters.Add(new SqlParameter("@mp_sqlstr",SqlDbType.VarChar,3000));
			comm.Parameters.Add(new SqlParameter("@mp_pageNumber",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_pageRows",SqlDbType.Int));
			comm.Parameters["@mp_sqlstr"].Value=strSql;
			comm.Parameters["@mp_pageNumber"].Value=strPageNum;
			comm.Parameters["@mp_pageRows"].Value=strPageRows;

			this.commandAdp.SelectCommand=comm;
			DataSet dataset=new DataSet();
			try
			{
				this.commandAdp.Fill(dataset);
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return dataset;
		
		}
		/// <summary>
		/// 获取SQL服务器时间
		/// </summary>
		public string GetSqlServerTimeDA()
		{
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_GetSqlServerTime";
			comm.CommandType=CommandType.StoredProcedure;
			// retValue is only returned after a successful read, because every failure throws.
			string retValue="";
			comm.Connection.Open();
			try
			{
				// ExecuteScalar returns the first column of the first row. If there is no row,
				// ToString on null throws inside the try and becomes an ApplicationException. The
				// tests parse the text with the invariant culture.
				retValue=comm.ExecuteScalar().ToString().Trim();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				comm.Connection.Close();
			}
			return retValue;
		}
		/// <summary>
		/// 删除账户的入帐临时记录
		/// </summary>
		/// <param name="strAcct">账户</param>
		/// <param name="strAcctType">临时账户类型</param>
		/// <param name="strRegister">机器码</param>
		/// <param name="strClerk">操作员</param>
		public void DeleteRoomFee_TempDA(string strAcct, string strAcctType,string strRegister,string strClerk)
		{
			//2006-11-30
            //按通知单写入挂帐,操作完毕后,调用清除临时帐
			SqlCommand comm=new SqlCommand();
			// Account, account type and register must be numeric strings for their Int and TinyInt
			// parameters. The clerk takes up to 50 characters.
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_DelRoomFee_Temp";
			comm.CommandType=CommandType.StoredProcedure;
			comm.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
			comm.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,50));
			comm.Parameters["@mp_acct"].Value=strAcct;
			comm.Parameters["@mp_accttype"].Value=strAcctType;
			comm.Parameters["@mp_register"].Value=strRegister;
			comm.Parameters["@mp_clerk"].Value=strClerk;
			comm.Connection.Open();
			try
			{
				comm.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				comm.Connection.Close();
			}
		
		
		}
		/// <summary>
		/// 写入折扣
		/// </summary>
		public void InsertYKTTransDiscountDA(string strAcct, string strAcctType, string strRegister,string strDiscount,string strTransCode,string strCardNo,string strFolio)
		{
			// Writes the card discount for one stay's folio. The rate is a Float such as "0.9",
			// the transaction code a SmallInt, and the folio a single character like "A".
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_insertTransByYKTDiscount";
			comm.CommandType=CommandType.StoredProcedure;
			comm.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_discount",SqlDbType.Float));
			comm.Parameters.Add(new SqlParameter("@mp_transcode",SqlDbType.SmallInt));
			comm.Parameters.Add(new SqlParameter("@mp_cardNo",SqlDbType.VarChar,20));
			comm.Parameters.Add(new SqlParameter("@mp_folio",SqlDbType.VarChar,1));
			comm.Parameters["@mp_acct"].Value=strAcct;
			comm.Parameters["@mp_accttype"].Value=strAcctType;
			comm.Parameters["@mp_register"].Value=strRegister;
			comm.Parameters["@mp_discount"].Value=strDiscount;
			comm.Parameters["@mp_transcode"].Value=strTransCode;
			comm.Parameters["@mp_cardNo"].Value=strCardNo;
			comm.Parameters["@mp_folio"].Value=strFolio;
			comm.Connection.Open();
			try
			{
				comm.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				comm.Connection.Close();
			}
		}
		/// <summary>
		/// 获取发生的折扣金额
		/// </summary>
		public string InsertYKTTransDiscount_GetDiscountAmountDA(string strAcct, string strAcctType, string strRegister,string strDiscount,string strTransCode,string strFolio)
		{
			// Asks the procedure for the discount amount, with the same account, stay, rate, code
			// and folio as the write above but no card number. For 150 of charges at "0.9", the
			// tests expect 15 from both this call and the serial version below.
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_insertYKTTransDiscount_GetAmount";
			comm.CommandType=CommandType.StoredProcedure;
			comm.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_discount",SqlDbType.Float));
			comm.Parameters.Add(new SqlParameter("@mp_transcode",SqlDbType.SmallInt));
			comm.Parameters.Add(new SqlParameter("@mp_folio",SqlDbType.VarChar,1));
			comm.Parameters["@mp_acct"].Value=strAcct;
			comm.Parameters["@mp_accttype"].Value=strAcctType;
			comm.Parameters["@mp_register"].Value=strRegister;
			comm.Parameters["@mp_discount"].Value=strDiscount;
			comm.Parameters["@mp_transcode"].Value=strTransCode;
			comm.Parameters["@mp_folio"].Value=strFolio;
			string retValue="";
			comm.Connection.Open();
			try
			{
				// Unlike the server-time read, this scalar is not trimmed, so any padding the
				// procedure returns stays in the string. A missing row throws in the same way.
				retValue=comm.ExecuteScalar().ToString();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				comm.Connection.Close();
			}
			return retValue;

		}
		/// <summary>
		/// 获取发生的折扣金额
		/// </summary>
		public string InsertYKTTransDiscount_GetAmountBySerialDA(string strTransCode, string strDiscount,string strSerialList)
		{
			// Asks the same amount question keyed by transaction serials instead of an account and
			// folio. The tests join the serials with commas. The list is VarChar 8000, so longer
			// lists are cut.
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_insertYKTTransDiscount_GetAmountBySerial";
			comm.CommandType=CommandType.StoredProcedure;
			comm.Parameters.Add(new SqlParameter("@mp_transcode",SqlDbType.SmallInt));
			comm.Parameters.Add(new SqlParameter("@mp_discount",SqlDbType.Float));
			comm.Parameters.Add(new SqlParameter("@mp_SerialList",SqlDbType.VarChar,8000));
			comm.Parameters["@mp_transcode"].Value=strTransCode;
			comm.Parameters["@mp_discount"].Value=strDiscount;
			comm.Parameters["@mp_SerialList"].Value=strSerialList;
			string retValue="";
			comm.Connection.Open();
			try
			{
				retValue=comm.ExecuteScalar().ToString();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				comm.Connection.Close();
			}
			return retValue;
		}
		/// <summary>
		/// 写入折扣
		/// </summary>
		public DataSet InsertTransDiscountBySerialDA(string strTransCode,string strDiscount,string strCardNo,string strSerialList)
		{
			// Writes discounts for the listed serials and returns the procedure's rows through
			// Fill, so the write happens inside the adapter call. The tests read the new row's
			// amount and serial from Tables[0].
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_insertTransYKTDiscountBySerial";
			comm.CommandType=CommandType.StoredProcedure;
			comm.Parameters.Add(new SqlParameter("@mp_discount",SqlDbType.Float));
			comm.Parameters.Add(new SqlParameter("@mp_transcode",SqlDbType.SmallInt));
			comm.Parameters.Add(new SqlParameter("@mp_cardNo",SqlDbType.VarChar,20));
			// The serial list is passed as @mp_serial here, not as @mp_SerialList as in the amount
			// query.
			comm.Parameters.Add(new SqlParameter("@mp_serial",SqlDbType.VarChar,8000));
			comm.Parameters["@mp_discount"].Value=strDiscount;
			comm.Parameters["@mp_transcode"].Value=strTransCode;
			comm.Parameters["@mp_cardNo"].Value=strCardNo;
			comm.Parameters["@mp_serial"].Value=strSerialList;
			this.commandAdp.SelectCommand=comm;
			DataSet dataset=new DataSet();
			try
			{
				this.commandAdp.Fill(dataset);
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return dataset;
		
		}
		/// <summary>
		/// 返回转单队列
		/// </summary>
		public DataSet GetTransListByReceiptNoDA(string strReceiptNo)
		{
			// Lists the transactions behind one receipt. For a settlement of two charges paid in
			// cash, the tests expect three rows: both charges and the payment.
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_insertYKTTrans_GetTransByReceipt";
			comm.CommandType=CommandType.StoredProcedure;
			comm.Parameters.Add(new SqlParameter("@mp_receipt",SqlDbType.Int));
			comm.Parameters["@mp_receipt"].Value=strReceiptNo;
			DataSet dataset=new DataSet();
			this.commandAdp.SelectCommand=comm;
			try
			{
				this.commandAdp.Fill(dataset);
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return dataset;
		}
		/// <summary>
		/// 更新YKT卡号
		/// </summary>
		public void UpdateTransYKTCardNoIfIsYKTDA(string strCardNo,string strReceiptNo,string strBalance,string strSaveAmt,string strTotalComm,string strPoint,string strIsPointCard)
		{
			// Writes the card number and the card's balance, saved amount, total and points
			// against one receipt. The four amounts are Floats parsed from strings, and the point
			// flag is a TinyInt. The tests expect the card balance to read back as the value
			// passed.
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_insertYKTTrans_WriteCardNo";
			comm.CommandType=CommandType.StoredProcedure;
			comm.Parameters.Add(new SqlParameter("@mp_cardno",SqlDbType.VarChar,20));
			comm.Parameters.Add(new SqlParameter("@mp_receiptno",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_Balance",SqlDbType.Float));
			comm.Parameters.Add(new SqlParameter("@mp_SaveAmount",SqlDbType.Float));
			comm.Parameters.Add(new SqlParameter("@mp_TotalComm",SqlDbType.Float));
			comm.Parameters.Add(new SqlParameter("@mp_Point",SqlDbType.Float));
			comm.Parameters.Add(new SqlParameter("@mp_IsPoint",SqlDbType.TinyInt));
			comm.Parameters["@mp_cardno"].Value=strCardNo;
			comm.Parameters["@mp_receiptno"].Value=strReceiptNo;
			comm.Parameters["@mp_Balance"].Value=strBalance;
			comm.Parameters["@mp_SaveAmount"].Value=strSaveAmt;
			comm.Parameters["@mp_TotalComm"].Value=strTotalComm;
			comm.Parameters["@mp_Point"].Value=strPoint;
			comm.Parameters["@mp_IsPoint"].Value=strIsPointCard;
			comm.Connection.Open();
			try
			{
				comm.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				comm.Connection.Close();
			}
		}
		/// <summary>
		/// 返回YKT类型
		/// </summary>
		public DataSet GetYKTTypeByInvoiceDA(string strReceiptNo)
		{
			// Returns the card recorded for a receipt; the tests read it from the cardno column.
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_insertYKTTrans_GetYKTTypeByInvoice";
			comm.CommandType=CommandType.StoredProcedure;
			comm.Parameters.Add(new SqlParameter("@mp_ReceiptNo",SqlDbType.Int));
			comm.Parameters["@mp_ReceiptNo"].Value=strReceiptNo;
			DataSet dataset=new DataSet();
			this.commandAdp.SelectCommand=comm;
			try
			{
				this.commandAdp.Fill(dataset);
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return dataset;
		}
		/// <summary>
		/// 取消YKT的转单
		/// </summary>
		public void CancelYKTTransDA(string strReceiptNo,string strCardNo)
		{
			// Takes back a card payment on a receipt. The tests expect the card to be refunded and
			// the paid items to be open again.
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_insertYKTTrans_cancelYKTTrans";
			comm.CommandType=CommandType.StoredProcedure;
			comm.Parameters.Add(new SqlParameter("@mp_receiptno",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_cardno",SqlDbType.VarChar,20));
			comm.Parameters["@mp_receiptno"].Value=strReceiptNo;
			comm.Parameters["@mp_cardno"].Value=strCardNo;
			comm.Connection.Open();
			try
			{
				comm.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				comm.Connection.Close();
			}

		}
		/// <summary>
		/// 返回应增送金额对应的专用礼券面额
		/// </summary>
		public DataSet GetTransGiftDA(string strAcct, string strAcctType, string strRegister,string strTransCode,string strFolio)
		{
			// Returns the gift voucher for one stay's folio and transaction code. Here the code is
			// an Int, while the serial version below sends it as a SmallInt.
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_insertYKTTrans_GetTransGift";
			comm.CommandType=CommandType.StoredProcedure;
			comm.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_transcode",SqlDbType.Int));
			comm.Parameters.Add(new SqlParameter("@mp_folio",SqlDbType.VarChar,1));
			comm.Parameters["@mp_acct"].Value=strAcct;
			comm.Parameters["@mp_accttype"].Value=strAcctType;
			comm.Parameters["@mp_register"].Value=strRegister;
			comm.Parameters["@mp_transcode"].Value=strTransCode;
			comm.Parameters["@mp_folio"].Value=strFolio;
			DataSet dataset=new DataSet();
			this.commandAdp.SelectCommand=comm;
			try
			{
				this.commandAdp.Fill(dataset);
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return dataset;
		}
		/// <summary>
		/// 返回应增送金额对应的专用礼券面额
		/// </summary>
		public DataSet GetTransGiftBySerialDA(string strTransCode,string strSerialList)
		{
			// Does the same voucher lookup over a comma-joined serial list of up to 8000
			// characters.
			SqlCommand comm=new SqlCommand();
			comm.Connection=this.con;
			comm.CommandText="hy2005_cashier_p_insertYKTTrans_GetTransGiftBySerial";
			comm.CommandType=CommandType.StoredProcedure;
			comm.Parameters.Add(new SqlParameter("@mp_transcode",SqlDbType.SmallInt));
			comm.Parameters.Add(new SqlParameter("@mp_seriallist",SqlDbType.VarChar,8000));
			comm.Parameters["@mp_transcode"].Value=strTransCode;
			comm.Parameters["@mp_seriallist"].Value=strSerialList;
			this.commandAdp.SelectCommand=comm;
			DataSet dataset=new DataSet();
			try
			{
				this.commandAdp.Fill(dataset);
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return dataset;
		
		}

	}
}
