/*
 * Runs SQL Server stored procedures over the class's shared connection and returns their results
 * as strings, string arrays or DataSets. Each method builds a new SqlCommand on this.con, binds
 * its string arguments to typed parameters, runs the procedure and reads any output parameters
 * back through ToString. Methods that read output parameters or a scalar open the connection
 * themselves and close it in a finally block. The DataSet methods instead load their command into
 * the shared commandAdp adapter and let Fill open and close the connection. Any failure inside a
 * try block is rethrown as an ApplicationException whose message is the original exception's full
 * text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace DA
{
	public partial class Cashier2006DA : IDisposable 
	{
		/// <summary>
		///  取消特殊账号DA
		/// </summary>
		public int SetCancleForSpecialAcctDA(string strAcct, string strClerk)
		{
			
			// Each call gets its own command, so only this.con is shared and parameters from one
			// call can never carry over into another.
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_tamain_leave"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			// @mp_acct is typed Int but receives a string, which SqlClient converts when the
			// command runs; text that does not parse as an integer fails inside the try below and
			// comes back as an ApplicationException.
			myCommand.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			// Clerk is VarChar(4) here, while most procedures in this file take VarChar(5); for
			// input parameters, a longer value is cut to the declared size before it is sent.
			myCommand.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,4));
			myCommand.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt));
			myCommand.Parameters["@mp_acct"].Value = strAcct;
			myCommand.Parameters["@mp_clerk"].Value = strClerk;
			// @mp_success is output-only, so no input value is set, and its value can only be read
			// after ExecuteNonQuery returns.
			myCommand.Parameters["@mp_success"].Direction = ParameterDirection.Output;
			// This 0 is overwritten on every path that reaches the return; any path that fails
			// throws instead, so the default itself is never returned.
			int strSuccess = 0;
			// Open sits before the try, so a failure to open propagates as the original exception
			// rather than as an ApplicationException, and the finally block does not run for it.
			myCommand.Connection.Open();
			try
			{
				myCommand.ExecuteNonQuery();
				// A TinyInt result such as 1 becomes "1" and then parses in base 10 to 1. If the
				// procedure leaves the output NULL, DBNull's ToString gives an empty string,
				// Convert.ToInt32 throws FormatException, and the catch turns that into an
				// ApplicationException.
				strSuccess = Convert.ToInt32(myCommand.Parameters["@mp_success"].Value.ToString(),10);
			}
			catch(Exception e)
			{
				// The original exception is flattened into message text, including its type,
				// message and stack trace. It is not attached as InnerException, so callers cannot
				// inspect the SqlException's properties.
				throw new ApplicationException(e.ToString()); 
			}
			finally
			{
				// Closing in finally puts the shared connection back in the closed state that the
				// next method's Open call needs, whether execution succeeded or failed.
				myCommand.Connection.Close();
			}
			return strSuccess;  
		}
		
		public string[] GetTransferTotalAmountDA(string strAcct,string strRegister,string strAcctType,string strAmount,string strFolio,string strClerk)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_GettranferTotalamount"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			myCommand.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			myCommand.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
			// The amount travels as VarChar(30) text rather than a number, so strAmount's
			// formatting reaches the procedure unchanged.
			myCommand.Parameters.Add(new SqlParameter("@mp_amount",SqlDbType.VarChar,30));
			myCommand.Parameters.Add(new SqlParameter("@mp_folio",SqlDbType.VarChar,1));
			myCommand.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			myCommand.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt));
			// This output is declared VarChar(30), so the amount the procedure reports comes back
			// as text and the caller must parse it.
			myCommand.Parameters.Add(new SqlParameter("@mp_canpostamount",SqlDbType.VarChar,30));
			myCommand.Parameters["@mp_acct"].Value = strAcct;
			myCommand.Parameters["@mp_register"].Value = strRegister;
			myCommand.Parameters["@mp_accttype"].Value = strAcctType;
			myCommand.Parameters["@mp_amount"].Value = strAmount;
			myCommand.Parameters["@mp_folio"].Value = strFolio;
			myCommand.Parameters["@mp_clerk"].Value = strClerk;
			myCommand.Parameters["@mp_success"].Direction = ParameterDirection.Output;
			myCommand.Parameters["@mp_canpostamount"].Direction = ParameterDirection.Output;
			// These defaults are overwritten whenever ExecuteNonQuery completes; on failure the
			// catch rethrows, so they are never returned.
			string strSuccess="0";
			string strCanPostAmount = "" ;
			
			myCommand.Connection.Open();

			try
			{
				myCommand.ExecuteNonQuery();
				// If the procedure leaves the output NULL, it reads back as an empty string, so
				// index 0 can be "" rather than a digit.
				strSuccess = myCommand.Parameters["@mp_success"].Value.ToString();	
				strCanPostAmount = myCommand.Parameters["@mp_canpostamount"].Value.ToString();
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			finally
			{
				myCommand.Connection.Close();
			}
			// For example, a success of 1 and an amount of 150.00 produce {"1", "150.00"}; callers
			// read the result by position.
			string[] strList = {strSuccess,strCanPostAmount};  
			return strList; 
		}


		
		/// <summary>
		/// Same shape as GetTransferTotalAmountDA but calls a different procedure. Its argument
		/// list takes strFolio before strAmount, the reverse of that method, so callers passing
		/// arguments by position must not swap them.
		/// </summary>
		public string[] GetAutoTransferTotalAmountDA(string strAcct,string strRegister,string strAcctType,string strFolio,string strAmount,string strClerk)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_GetautotranferTotalamount"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			myCommand.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			myCommand.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
			// Folio is a single character; longer input is cut to its first character before
			// sending.
			myCommand.Parameters.Add(new SqlParameter("@mp_folio",SqlDbType.VarChar,1));
			myCommand.Parameters.Add(new SqlParameter("@mp_amount",SqlDbType.VarChar,30));
			myCommand.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			myCommand.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt));
			myCommand.Parameters.Add(new SqlParameter("@mp_canpostamount",SqlDbType.VarChar,30));
			myCommand.Parameters["@mp_acct"].Value = strAcct;
			myCommand.Parameters["@mp_register"].Value = strRegister;
			myCommand.Parameters["@mp_accttype"].Value = strAcctType;
			myCommand.Parameters["@mp_folio"].Value = strFolio;
			// The amount is text of up to 30 characters, the same limit as in the manual variant.
			myCommand.Parameters["@mp_amount"].Value = strAmount;
			myCommand.Parameters["@mp_clerk"].Value = strClerk;
			myCommand.Parameters["@mp_success"].Direction = ParameterDirection.Output;
			myCommand.Parameters["@mp_canpostamount"].Direction = ParameterDirection.Output;
			string strSuccess="0";
			string strCanPostAmount = "";
			
			myCommand.Connection.Open();

			try
			{
				myCommand.ExecuteNonQuery();
				strSuccess = myCommand.Parameters["@mp_success"].Value.ToString();
				strCanPostAmount = myCommand.Parameters["@mp_canpostamount"].Value.ToString();
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			finally
			{
				myCommand.Connection.Close();
			}
			// Returns {success, can-post amount} in the same order as GetTransferTotalAmountDA, so
			// both results can be read the same way.
			string[] strList = {strSuccess,strCanPostAmount};  
			return strList; 
		}

		public string[] inCashierTransferToMemberDA(string strAcct, string strRegister, string strAcctType, string strRoom, string strFolio,string strAutoTranfer,string strTransCode,string strTxToCardID,string strTxToMemCardNO,string strRemarks,string strType,string strSerialList,string strSelectDebit,string strSelectDeposit,string strSelectPayment,string strClerk,string strUserID,string strModule)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_tranfertomember"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			myCommand.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			myCommand.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
			myCommand.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,10));
			myCommand.Parameters.Add(new SqlParameter("@mp_folio",SqlDbType.VarChar,1));
			// This flag is TinyInt, so strAutoTranfer must hold an integer from 0 to 255; anything
			// else fails to convert when the command runs.
			myCommand.Parameters.Add(new SqlParameter("@mp_autotranfer",SqlDbType.TinyInt));
			myCommand.Parameters.Add(new SqlParameter("@mp_transcode",SqlDbType.Int));
			myCommand.Parameters.Add(new SqlParameter("@mp_txtocardid",SqlDbType.Int));
			myCommand.Parameters.Add(new SqlParameter("@mp_txtomemcardno",SqlDbType.VarChar,30));
			// Remarks are NVarChar, so non-ASCII text is sent intact, up to 100 characters.
			myCommand.Parameters.Add(new SqlParameter("@mp_remarks",SqlDbType.NVarChar,100));
			myCommand.Parameters.Add(new SqlParameter("@mp_type",SqlDbType.SmallInt));
			// The serial list is sent as Text with no size cap. InserttmpSelPrintDA (VarChar 7000)
			// and ModifyTransClerkDA (VarChar 8000) truncate longer lists.
			myCommand.Parameters.Add(new SqlParameter("@mp_seriallist",SqlDbType.Text)); 
			myCommand.Parameters.Add(new SqlParameter("@mp_selectdebit",SqlDbType.VarChar,30));
			myCommand.Parameters.Add(new SqlParameter("@mp_selectdeposit",SqlDbType.VarChar,30));
			myCommand.Parameters.Add(new SqlParameter("@mp_selectpayment",SqlDbType.VarChar,30));
			myCommand.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			myCommand.Parameters.Add(new SqlParameter("@mp_userid",SqlDbType.VarChar,30));
			myCommand.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.NVarChar,60));
			myCommand.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));
			// The receipt number is an Int output; it comes back as decimal text, or as an empty
			// string if the procedure leaves it NULL.
			myCommand.Parameters.Add(new SqlParameter("@mp_receiptno",SqlDbType.Int));
			myCommand.Parameters["@mp_acct"].Value = strAcct;
			myCommand.Parameters["@mp_register"].Value = strRegister;
			myCommand.Parameters["@mp_accttype"].Value = strAcctType;
			myCommand.Parameters["@mp_room"].Value = strRoom;
			myCommand.Parameters["@mp_folio"].Value = strFolio;
			myCommand.Parameters["@mp_autotranfer"].Value = strAutoTranfer;
			myCommand.Parameters["@mp_transcode"].Value = strTransCode;
			myCommand.Parameters["@mp_txtocardid"].Value = strTxToCardID;
			myCommand.Parameters["@mp_txtomemcardno"].Value = strTxToMemCardNO;
			myCommand.Parameters["@mp_remarks"].Value = strRemarks;
			myCommand.Parameters["@mp_type"].Value = strType;
			myCommand.Parameters["@mp_seriallist"].Value = strSerialList;
			myCommand.Parameters["@mp_selectdebit"].Value = strSelectDebit;
			myCommand.Parameters["@mp_selectdeposit"].Value = strSelectDeposit;
			myCommand.Parameters["@mp_selectpayment"].Value = strSelectPayment;
			myCommand.Parameters["@mp_clerk"].Value = strClerk;
			myCommand.Parameters["@mp_userid"].Value = strUserID;
			myCommand.Parameters["@mp_module"].Value = strModule;
			myCommand.Parameters["@mp_success"].Direction = ParameterDirection.Output;
			myCommand.Parameters["@mp_receiptno"].Direction = ParameterDirection.Output;
			
			myCommand.Connection.Open();

			string strSuccess="0";
			string strReciptNo="";

			try
			{
				myCommand.ExecuteNonQuery();
				strSuccess = myCommand.Parameters["@mp_success"].Value.ToString();
				// Read only after ExecuteNonQuery, because output parameter values are filled in
				// only when the call finishes.
				strReciptNo = myCommand.Parameters["@mp_receiptno"].Value.ToString();
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			finally
			{
				myCommand.Connection.Close();
			}
			string[] strList = {strSuccess,strReciptNo};  
			return strList; 
		}

		public string inCashierYKTToMemPointDA(string strAcct, string strRegister, string strAcctType, string strRoom, string strReceiptNo,string strTxToMemCardNo,string strClerk,string strUserID,string strModule)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_tomempoint"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			myCommand.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			myCommand.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
			myCommand.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,10));
			myCommand.Parameters.Add(new SqlParameter("@mp_receiptno",SqlDbType.Int));
			// The card number is VarChar(20) here but VarChar(30) in inCashierTransferToMemberDA,
			// so a number longer than 20 characters is truncated for this call only.
			myCommand.Parameters.Add(new SqlParameter("@mp_txtomemcardno",SqlDbType.VarChar,20));
			myCommand.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			myCommand.Parameters.Add(new SqlParameter("@mp_userid",SqlDbType.VarChar,30));
			myCommand.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.NVarChar,60));
			myCommand.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));
			myCommand.Parameters["@mp_acct"].Value = strAcct;
			myCommand.Parameters["@mp_register"].Value = strRegister;
			myCommand.Parameters["@mp_accttype"].Value = strAcctType;
			myCommand.Parameters["@mp_room"].Value = strRoom;
			myCommand.Parameters["@mp_receiptno"].Value = strReceiptNo;
			myCommand.Parameters["@mp_txtomemcardno"].Value = strTxToMemCardNo;
			myCommand.Parameters["@mp_clerk"].Value = strClerk;
			myCommand.Parameters["@mp_userid"].Value = strUserID;
			myCommand.Parameters["@mp_module"].Value = strModule;
			myCommand.Parameters["@mp_success"].Direction = ParameterDirection.Output;
			
			// The default here is an empty string rather than "0", but it is still overwritten
			// whenever execution succeeds.
			string strSuccess="";

			myCommand.Connection.Open();

			try
			{
				myCommand.ExecuteNonQuery();
				// Returned as raw text, so callers compare strings such as "1" rather than
				// integers.
				strSuccess = myCommand.Parameters["@mp_success"].Value.ToString();
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			finally
			{
				myCommand.Connection.Close();
			}
			return strSuccess; 

		}

		/// <summary>
		/// Reads one value with no output parameters: ExecuteScalar returns the first column of the
		/// first row of the procedure's first result set.
		/// </summary>
		public string GetMemberCardNoDA(string strAcct, string strAcctType)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_GetMemCardNo"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int)); 
			myCommand.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
			myCommand.Parameters["@mp_acct"].Value = strAcct;
			myCommand.Parameters["@mp_accttype"].Value = strAcctType;
			string strResult = "";

			myCommand.Connection.Open();

			try
			{
				// If no rows come back, ExecuteScalar returns null and ToString throws
				// NullReferenceException, which surfaces as an ApplicationException. A NULL column
				// value reads back as an empty string instead.
				strResult = myCommand.ExecuteScalar().ToString();
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			finally
			{
				myCommand.Connection.Close();
			}
			return strResult;   
		 }

		public string GetMemberCardBalanceDA(string strCardID, string strPassword)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_Cashier_p_GetMemCardBalance"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_CardID",SqlDbType.VarChar,10)); 
			myCommand.Parameters.Add(new SqlParameter("@mp_Password",SqlDbType.VarChar,15));
			// Real maps to a single-precision float. The value comes back as System.Single, and
			// its ToString uses the current culture, so the decimal separator depends on the
			// thread's culture settings.
			myCommand.Parameters.Add(new SqlParameter("@mp_Balance",SqlDbType.Real));
			myCommand.Parameters["@mp_CardID"].Value = strCardID;
			myCommand.Parameters["@mp_Password"].Value = strPassword;
			myCommand.Parameters["@mp_Balance"].Direction = ParameterDirection.Output;
			string strResult = "";

			myCommand.Connection.Open();

			try
			{
				myCommand.ExecuteNonQuery();
				strResult = myCommand.Parameters["@mp_Balance"].Value.ToString();
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			finally
			{
				myCommand.Connection.Close();
			}
			return strResult;   
		}

		/// <summary>
		/// Returns {card name, card number}, read from two output parameters in that order.
		/// </summary>
		public string[] GetMemberCardNameDA(string strCardID, string strPassword)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_GetMemCardName"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_CardID",SqlDbType.VarChar,10)); 
			myCommand.Parameters.Add(new SqlParameter("@mp_Password",SqlDbType.VarChar,15));
			// The name is limited to VarChar(60) and the number to VarChar(40); neither has an
			// input value, both are set only by the procedure.
			myCommand.Parameters.Add(new SqlParameter("@mp_CardName",SqlDbType.VarChar,60));
			myCommand.Parameters.Add(new SqlParameter("@mp_CardNo",SqlDbType.VarChar,40));
			myCommand.Parameters["@mp_CardID"].Value = strCardID;
			myCommand.Parameters["@mp_Password"].Value = strPassword;
			myCommand.Parameters["@mp_CardName"].Direction = ParameterDirection.Output;
			myCommand.Parameters["@mp_CardNo"].Direction = ParameterDirection.Output;
			string strCardName = "";
			string strCardNo = "";

			myCommand.Connection.Open();

			try
			{
				myCommand.ExecuteNonQuery();
				strCardName = myCommand.Parameters["@mp_CardName"].Value.ToString();
				strCardNo= myCommand.Parameters["@mp_CardNo"].Value.ToString();
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			finally
			{
				myCommand.Connection.Close();
			}
			string[] strList = {strCardName,strCardNo};  
			return strList; 
		}
		
		public string GetMemberCardIfExistDA(string strCardID, string strPassword)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_GetMemCardIfExist"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_CardID",SqlDbType.VarChar,10)); 
			myCommand.Parameters.Add(new SqlParameter("@mp_Password",SqlDbType.VarChar,15));
			myCommand.Parameters.Add(new SqlParameter("@mp_ChkCard",SqlDbType.SmallInt));
			myCommand.Parameters["@mp_CardID"].Value = strCardID;
			myCommand.Parameters["@mp_Password"].Value = strPassword;
			myCommand.Parameters["@mp_ChkCard"].Direction = ParameterDirection.Output;
			string strResult = "";

			myCommand.Connection.Open();

			try
			{
				myCommand.ExecuteNonQuery();
				strResult = myCommand.Parameters["@mp_ChkCard"].Value.ToString();
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			finally
			{
				myCommand.Connection.Close();
			}
			return strResult;   
		}

		/// <summary>
		/// Looks up a card by company instead of card ID and returns {check result, card ID}, each
		/// read from an output parameter.
		/// </summary>
		public string[] GetMemberCardIfExistByCompanyDA(string strCompany, string strPassword)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_GetMemCardIfExistByCompany"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_Company",SqlDbType.VarChar,40)); 
			myCommand.Parameters.Add(new SqlParameter("@mp_Password",SqlDbType.VarChar,15));
			myCommand.Parameters.Add(new SqlParameter("@mp_ChkCard",SqlDbType.SmallInt));
			myCommand.Parameters.Add(new SqlParameter("@mp_CardID",SqlDbType.VarChar,10));
			myCommand.Parameters["@mp_Company"].Value = strCompany;
			myCommand.Parameters["@mp_Password"].Value = strPassword;
			myCommand.Parameters["@mp_ChkCard"].Direction = ParameterDirection.Output;
			myCommand.Parameters["@mp_CardID"].Direction = ParameterDirection.Output;
			string strChkCard = "";
			string strCardID = "";
			myCommand.Connection.Open();

			try
			{
				myCommand.ExecuteNonQuery();
				// Both outputs are trimmed, so padding around the SmallInt text or the card ID is
				// stripped before callers compare them; the other readers in this file return
				// outputs untrimmed.
				strChkCard = myCommand.Parameters["@mp_ChkCard"].Value.ToString().Trim();
				strCardID = myCommand.Parameters["@mp_CardID"].Value.ToString().Trim();
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			finally
			{
				myCommand.Connection.Close();
			}
			string[] strList = {strChkCard,strCardID};  
			return strList;   
		}
		
		/// <summary>
		/// Fills a DataSet through the shared commandAdp. Fill opens the closed connection itself
		/// and closes it afterwards, which is why this method has no Open or finally.
		/// </summary>
		public DataSet GetScribeOrCancleDA(string strClerk)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_gettrans_scribeorcancle"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,4)); 
			myCommand.Parameters["@mp_clerk"].Value = strClerk;
			// Replaces the adapter's SelectCommand. The adapter keeps pointing at this command
			// after the call until the next DataSet method overwrites it.
			this.commandAdp.SelectCommand = myCommand;
			DataSet myResult = new DataSet(); 
			try
			{
				// Fill adds one DataTable per result set the procedure returns; a procedure that
				// returns no result set leaves the DataSet with no tables.
				this.commandAdp.Fill(myResult);
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			return myResult;   
		}

		/// <summary>
		/// Same pattern as GetScribeOrCancleDA against a different procedure; clerk is again
		/// limited to VarChar(4).
		/// </summary>
		public DataSet GetCancleReceiptDA(string strClerk)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_getcancelreceipt"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,4)); 
			myCommand.Parameters["@mp_clerk"].Value = strClerk;
			this.commandAdp.SelectCommand = myCommand;
			DataSet dsResult = new DataSet(); 
			try
			{
				this.commandAdp.Fill(dsResult);
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			return dsResult;   
		}

		/// <summary>
		/// Same adapter pattern. The returned DataSet is new on each call, so tables from an
		/// earlier call never mix in.
		/// </summary>
		public DataSet GetTransReferIsNullDA(string strClerk)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_gettrans_referisnull"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,4)); 
			myCommand.Parameters["@mp_clerk"].Value = strClerk;
			this.commandAdp.SelectCommand = myCommand;
			DataSet myResult = new DataSet(); 
			try
			{
				this.commandAdp.Fill(myResult);
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			return myResult;   
		}


		
		/// <summary>
		/// Same adapter pattern against another procedure; an exception from Fill is wrapped the
		/// same way as in the other methods.
		/// </summary>
		public DataSet GetCheckOutNoAddRoomFeeDA(string strClerk)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_getcheckou_noaddrmfee"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,4)); 
			myCommand.Parameters["@mp_clerk"].Value = strClerk;
			this.commandAdp.SelectCommand = myCommand;
			DataSet myResult = new DataSet(); 
			try
			{
				this.commandAdp.Fill(myResult);
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			return myResult;   
		}

		/// <summary>
		/// Same adapter pattern. Because commandAdp is shared, this call's command replaces
		/// whichever command the previous DataSet method left on it.
		/// </summary>
		public DataSet GetTxToArReceiptByManDA(string strClerk)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_gettxtoarreceipt_byman"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,4));
			myCommand.Parameters["@mp_clerk"].Value = strClerk;
			this.commandAdp.SelectCommand = myCommand;
			DataSet myResult = new DataSet(); 
			try
			{
				this.commandAdp.Fill(myResult);
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			return myResult;   
		}

		/// <summary>
		/// Sends a clerk, user ID and serial list to the insert procedure. Nothing is returned, so
		/// success shows only as the absence of an exception.
		/// </summary>
		public void InserttmpSelPrintDA(string strClerk, string strUserID,string strSerialList)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_tmpSelPrint_insert"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			myCommand.Parameters.Add(new SqlParameter("@mp_userid",SqlDbType.VarChar,20)); 
			// VarChar(7000): a serial list longer than 7000 characters is cut to that length
			// before sending.
			myCommand.Parameters.Add(new SqlParameter("@mp_seriallist",SqlDbType.VarChar,7000)); 
			myCommand.Parameters["@mp_clerk"].Value = strClerk;
			myCommand.Parameters["@mp_userid"].Value = strUserID;
			myCommand.Parameters["@mp_seriallist"].Value = strSerialList;

			myCommand.Connection.Open();

			try
			{
				myCommand.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			finally
			{
				myCommand.Connection.Close();
			}


		}

		/// <summary>
		/// Passes the current clerk, the new clerk and the serial list; returns nothing, so callers
		/// learn of failure only through the wrapped exception.
		/// </summary>
		public void ModifyTransClerkDA(string strClerk, string strUserID, string strNewClerk, string strSerialList)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_ModifyTransClerk"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			myCommand.Parameters.Add(new SqlParameter("@mp_userid",SqlDbType.VarChar,20));
			myCommand.Parameters.Add(new SqlParameter("@mp_newClerk",SqlDbType.VarChar,5));
			// The serial list cap here is 8000 characters, the largest size a non-max VarChar
			// allows, so longer lists are truncated.
			myCommand.Parameters.Add(new SqlParameter("@mp_seriallist",SqlDbType.VarChar,8000));
			myCommand.Parameters["@mp_clerk"].Value = strClerk;
			myCommand.Parameters["@mp_userid"].Value = strUserID;
			myCommand.Parameters["@mp_newClerk"].Value = strNewClerk;
			myCommand.Parameters["@mp_seriallist"].Value = strSerialList;
			myCommand.Connection.Open();

			try
			{
				myCommand.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			finally
			{
				myCommand.Connection.Close();
			}
		}

		/// <summary>
		/// Takes the same clerk and user ID pair as InserttmpSelPrintDA and SelecttmpSelPrintDA,
		/// but no serial list.
		/// </summary>
		public void DeletetmpSelPrintDA(string strClerk, string strUserID)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_tmpSelPrint_delete"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			myCommand.Parameters.Add(new SqlParameter("@mp_userid",SqlDbType.VarChar,20)); 
			myCommand.Parameters["@mp_clerk"].Value = strClerk;
			myCommand.Parameters["@mp_userid"].Value = strUserID;
			myCommand.Connection.Open();

			try
			{
				myCommand.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			finally
			{
				myCommand.Connection.Close();
			}


		}

		/// <summary>
		/// Returns, as text, the first column of the first row from the procedure's result, keyed
		/// by the same clerk and user ID pair as the insert and delete methods.
		/// </summary>
		public string SelecttmpSelPrintDA(string strClerk, string strUserID)
		{
			SqlCommand myCommand = new SqlCommand(); 
			myCommand.Connection = this.con;
			myCommand.CommandText = "hy2005_cashier_p_tmpSelPrint_select"; 
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			myCommand.Parameters.Add(new SqlParameter("@mp_userid",SqlDbType.VarChar,20));
			myCommand.Parameters["@mp_clerk"].Value = strClerk;
			myCommand.Parameters["@mp_userid"].Value = strUserID;

			string strResult = "";
			myCommand.Connection.Open();

			try
			{
				// If no row comes back, null makes ToString throw, which is reported as an
				// ApplicationException; a NULL column value gives an empty string.
				strResult=myCommand.ExecuteScalar().ToString();
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString()); 
			}
			finally
			{
				myCommand.Connection.Close();
			}
			return strResult;   
		}
		

	}
}
