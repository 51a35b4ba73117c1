/*
 * Calls the cashier stored procedures on SQL Server through the class's shared connection con and
 * adapter commandAdp. The calls cover an automatic transfer posting, record-lock rows, code
 * lookups, existence and count checks, and paged account listings. Every method builds a fresh
 * stored-procedure SqlCommand and assigns the caller's strings to typed parameters, so conversion
 * happens only at execution. It then reads output parameters, a scalar or a filled DataSet.
 * Methods that call Open need con closed on entry and close it in finally, so calls on one
 * instance must not overlap.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace DA
{
	public partial class Cashier2006DA:IDisposable
	{
	    #region 销账
	     /// <summary>
	     /// Runs the automatic transfer procedure and returns a two-element array: index 0 is the
	     /// success flag and index 1 is the receipt number, both read from output parameters. The
	     /// account and register strings must parse as integers, and the account type is sent as
	     /// TinyInt, so it must fall in 0 to 255 or execution fails and is wrapped below.
	     /// </summary>
	     public int[] JieZhangAutoTrTransferDA(string strAcct,string strRegister,string strAcctType,string strRoom
			 ,string strFolio,string strClerk,string strUserID,string strModule)
	     {
			 SqlCommand sqlCmd=new SqlCommand();
			 sqlCmd.Connection=con;
			 sqlCmd.CommandText="hy2005_cashier_p_autotransfer";
			 sqlCmd.CommandType=CommandType.StoredProcedure;
			 sqlCmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int,4));
			 sqlCmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int,4));
			 sqlCmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
			 sqlCmd.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,10));
			 // Folio is sized to one character, and SqlClient cuts longer input strings to the
			 // parameter size, so only the first character reaches the procedure.
			 sqlCmd.Parameters.Add(new SqlParameter("@mp_folio",SqlDbType.VarChar,1));
			 sqlCmd.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			 sqlCmd.Parameters.Add(new SqlParameter("@mp_userid",SqlDbType.VarChar,30));
			 sqlCmd.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.NVarChar,60));
			 sqlCmd.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));
			 sqlCmd.Parameters.Add(new SqlParameter("@mp_receiptno",SqlDbType.Int,4));
			 sqlCmd.Parameters["@mp_acct"].Value=strAcct;
			 sqlCmd.Parameters["@mp_register"].Value=strRegister;
			 sqlCmd.Parameters["@mp_accttype"].Value=strAcctType;
			 sqlCmd.Parameters["@mp_room"].Value=strRoom;
			 sqlCmd.Parameters["@mp_folio"].Value=strFolio;
			 sqlCmd.Parameters["@mp_clerk"].Value=strClerk;
			 sqlCmd.Parameters["@mp_userid"].Value=strUserID;
			 sqlCmd.Parameters["@mp_module"].Value=strModule;
			 // Only success and receipt number are outputs; every other parameter keeps the
			 // default Input direction.
			 sqlCmd.Parameters["@mp_success"].Direction=ParameterDirection.Output;
			 sqlCmd.Parameters["@mp_receiptno"].Direction=ParameterDirection.Output;
			 int[] arr=new int[2];
			 // Open sits before the try, so a failure here escapes unwrapped and the finally block
			 // is never reached. Open also throws if con is already open, for example while
			 // another call on this instance is still running.
			 sqlCmd.Connection.Open();
			 try
			 {
				 sqlCmd.ExecuteNonQuery();
				 // A NULL output arrives as DBNull, whose ToString is empty, so Convert.ToInt32
				 // throws FormatException, which the catch below wraps; a value of 1 comes back as
				 // "1" and then 1.
				 arr[0]=Convert.ToInt32(sqlCmd.Parameters["@mp_success"].Value.ToString());
				 arr[1]=Convert.ToInt32(sqlCmd.Parameters["@mp_receiptno"].Value.ToString());
				 
			 }
			 catch(Exception ex)
			 {
				// The original exception's type, message and stack trace survive only as text in
				// the new message, so callers cannot catch SqlException or FormatException by
				// type.
				throw new ApplicationException(ex.ToString());
			 }
			 finally
			 {
				// Closing in finally leaves con in the closed state that the next method's Open
				// depends on.
				sqlCmd.Connection.Close();
			 }
			 return arr;
	     }
		#endregion
		#region 删除锁定表
		/// <summary>
		/// Removes a lock row through the newer lock procedure, identified by key value, table
		/// name, key name, user ID and IP address; it pairs with InsertSdpLockNewDA. Nothing is
		/// returned, so the caller is not told whether a row was actually removed.
		/// </summary>
		public void DeltetSdpLockNewDA(string strKeyValue,string strTableName,string strUserID,string strKeyName,string strIPAddress)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_sdp_lock_new_delete";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			// A key value longer than 200 characters is cut to the parameter size before it
			// reaches the procedure.
			sqlCmd.Parameters.Add(new SqlParameter("@mp_KeyValue",SqlDbType.VarChar,200));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_TableName",SqlDbType.VarChar,50));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_UserID",SqlDbType.VarChar,100));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_KeyName",SqlDbType.VarChar,50));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_IPAddress",SqlDbType.VarChar,20));
			sqlCmd.Parameters["@mp_KeyValue"].Value=strKeyValue;
			sqlCmd.Parameters["@mp_TableName"].Value=strTableName;
			sqlCmd.Parameters["@mp_UserID"].Value=strUserID;
			sqlCmd.Parameters["@mp_KeyName"].Value=strKeyName;
			sqlCmd.Parameters["@mp_IPAddress"].Value=strIPAddress;
			sqlCmd.Connection.Open();
			try
			{
				sqlCmd.ExecuteNonQuery();
				
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				sqlCmd.Connection.Close();
			}
		}
		#endregion
		#region 锁定表--增加信息
		/// <summary>
		/// Tries to take a lock through the newer procedure and returns { success, message } as
		/// strings read from the two output parameters. Unlike InsertSdpLockDA, this hands the
		/// procedure's outcome back, so the caller decides from the success string whether the lock
		/// was granted.
		/// </summary>
		public string[] InsertSdpLockNewDA(string strKeyValue,string strTableName,string strUserID,string strKeyName,string strIPAddress)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_sdp_lock_new_insert";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_KeyValue",SqlDbType.VarChar,200));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_TableName",SqlDbType.VarChar,50));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_UserID",SqlDbType.VarChar,100));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_KeyName",SqlDbType.VarChar,50));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_IPAddress",SqlDbType.VarChar,20));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.Int,4));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_message",SqlDbType.VarChar,50));
			sqlCmd.Parameters["@mp_KeyValue"].Value=strKeyValue;
			sqlCmd.Parameters["@mp_TableName"].Value=strTableName;
			sqlCmd.Parameters["@mp_UserID"].Value=strUserID;
			sqlCmd.Parameters["@mp_KeyName"].Value=strKeyName;
			sqlCmd.Parameters["@mp_IPAddress"].Value=strIPAddress;
			sqlCmd.Parameters["@mp_success"].Direction=ParameterDirection.Output;
			sqlCmd.Parameters["@mp_message"].Direction=ParameterDirection.Output;
			sqlCmd.Connection.Open();
			string strSuccess="";
			string strMessage="";
			try
			{
				sqlCmd.ExecuteNonQuery();
				// No numeric conversion is applied, so a NULL success or message becomes an empty
				// string here instead of raising an exception.
				strSuccess=sqlCmd.Parameters["@mp_success"].Value.ToString();
				strMessage=sqlCmd.Parameters["@mp_message"].Value.ToString();
				
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				sqlCmd.Connection.Close();
			}
			// The order is fixed: index 0 holds success and index 1 holds the message.
			string[] strArr=new string[]{strSuccess,strMessage};
			return strArr;
		}
		#endregion
		#region 插入锁定表信息
		/// <summary>
		/// Inserts a lock row with the older procedure, passing the same five values as
		/// InsertSdpLockNewDA but declaring no outputs, so nothing the procedure reports comes back
		/// to the caller.
		/// </summary>
		public void InsertSdpLockDA(string strKeyValue,string strTableName,string strUserID,string strKeyName,string strIPAddress)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_sdp_lock_insert";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_KeyValue",SqlDbType.VarChar,200));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_TableName",SqlDbType.VarChar,50));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_UserID",SqlDbType.VarChar,100));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_KeyName",SqlDbType.VarChar,50));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_IPAddress",SqlDbType.VarChar,20));
			sqlCmd.Parameters["@mp_KeyValue"].Value=strKeyValue;
			sqlCmd.Parameters["@mp_TableName"].Value=strTableName;
			sqlCmd.Parameters["@mp_UserID"].Value=strUserID;
			sqlCmd.Parameters["@mp_KeyName"].Value=strKeyName;
			sqlCmd.Parameters["@mp_IPAddress"].Value=strIPAddress;
			sqlCmd.Connection.Open();
			try
			{
				sqlCmd.ExecuteNonQuery();
				
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				sqlCmd.Connection.Close();
			}
		}
		#endregion
		#region 删除锁定表信息
		/// <summary>
		/// Deletes a lock row with the older procedure using only key value, table name and key
		/// name; no user ID or IP address is sent with this call.
		/// </summary>
		public void DeleteSpdLockDA(string strKeyValue,string strTableName,string strKeyName)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_sdp_lock_delete";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_KeyValue",SqlDbType.VarChar,200));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_TableName",SqlDbType.VarChar,50));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_KeyName",SqlDbType.VarChar,50));
			sqlCmd.Parameters["@mp_KeyValue"].Value=strKeyValue;
			sqlCmd.Parameters["@mp_TableName"].Value=strTableName;
			sqlCmd.Parameters["@mp_KeyName"].Value=strKeyName;
			sqlCmd.Connection.Open();
			try
			{
				sqlCmd.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				sqlCmd.Connection.Close();
			}
        }
        #endregion
		#region 判断是否已经存在数据锁定
		/// <summary>
		/// Reports who holds a lock. It returns an empty string when the procedure yields no rows;
		/// otherwise it returns the first row's USERID and IPAddress columns joined by a literal
		/// separator character. Only row 0 is read, even when several rows match.
		/// </summary>
		public string IfExistSdpLockDA(string strKeyValue,string strTableName,string strKeyName)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_sdp_lock_IfExist";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_KeyValue",SqlDbType.VarChar,200));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_TableName",SqlDbType.VarChar,50));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_KeyName",SqlDbType.VarChar,50));
			sqlCmd.Parameters["@mp_KeyValue"].Value=strKeyValue;
			sqlCmd.Parameters["@mp_TableName"].Value=strTableName;
			sqlCmd.Parameters["@mp_KeyName"].Value=strKeyName;
			string str="";
			// The connection is opened before the adapter fills; a data adapter's Fill leaves an
			// already-open connection open, which is why the finally block must close it.
			sqlCmd.Connection.Open();
			try
			{
				DataSet ds=new DataSet();
				// commandAdp is shared across the class, so this assignment replaces whatever
				// command the previous call left on it.
				commandAdp.SelectCommand=sqlCmd;
				commandAdp.Fill(ds);
				// If the procedure returns no result set, the DataSet has no tables, this index
				// throws, and the catch wraps the error.
				DataTable dt=ds.Tables[0];
				if(dt.Rows.Count>0)
					str=dt.Rows[0]["USERID"].ToString()+"在"+dt.Rows[0]["IPAddress"].ToString();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				sqlCmd.Connection.Close();
			}
			return str;
		}
		#endregion
        #region 判断是否被本机锁定
		/// <summary>
		/// Asks whether the key is locked from the given IP address and returns the value in the
		/// first column of the first row as a string.
		/// </summary>
		public string IfExistSdpLockLocalhostDA(string strKeyValue,string strTableName,string strKeyName,string strIPAddress)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_sdp_lock_IfExistLocal";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_KeyValue",SqlDbType.VarChar,200));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_TableName",SqlDbType.VarChar,50));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_keyName",SqlDbType.VarChar,50));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_IPAddress",SqlDbType.VarChar,20));
			sqlCmd.Parameters["@mp_KeyValue"].Value=strKeyValue;
			sqlCmd.Parameters["@mp_TableName"].Value=strTableName;
			sqlCmd.Parameters["@mp_keyName"].Value=strKeyName;
			sqlCmd.Parameters["@mp_IPAddress"].Value=strIPAddress;
			string str="";
			sqlCmd.Connection.Open();
			try
			{
				// ExecuteScalar returns null when the procedure yields no rows, so ToString throws
				// NullReferenceException, which is wrapped; a NULL column value instead becomes an
				// empty string.
				str=sqlCmd.ExecuteScalar().ToString();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				sqlCmd.Connection.Close();
			}
			return str;
		}
		#endregion
        #region 获得returnCode、returnDescp
		/// <summary>
		/// Looks up a code and description for a query string and returns { code, description }
		/// from two output parameters. Either one comes back as an empty string when its output is
		/// NULL.
		/// </summary>
		public string[] GetTrnCfgCodeBySystemInforDA(string strInfor)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_GetTrnCfgCodeBySystemInfor";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			// The query string is limited to 30 characters by the parameter size, so longer input
			// is truncated.
			sqlCmd.Parameters.Add(new SqlParameter("@mp_strquery",SqlDbType.VarChar,30));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_returnCode",SqlDbType.VarChar,10));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_returnDescp",SqlDbType.VarChar,30));
			sqlCmd.Parameters["@mp_strquery"].Value=strInfor;
			sqlCmd.Parameters["@mp_returnCode"].Direction=ParameterDirection.Output;
			sqlCmd.Parameters["@mp_returnDescp"].Direction=ParameterDirection.Output;
			string strCode="";
			string strDescp="";
			sqlCmd.Connection.Open();
			try
			{
				sqlCmd.ExecuteNonQuery();
				strCode=sqlCmd.Parameters["@mp_returnCode"].Value.ToString();
				strDescp=sqlCmd.Parameters["@mp_returnDescp"].Value.ToString();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				sqlCmd.Connection.Close();
			}
			string[] strArr=new string[]{strCode,strDescp};
			return strArr;
		}
		#endregion
        #region 维护账单
		#region 根据transfer方取出Gst_name
		/// <summary>
		/// Returns the first column of the first row from the transfer-guest procedure as a string,
		/// for the given account, account type and register.
		/// </summary>
		public string GetTxTransGstNameByAcctDA(string strAcct,string strAcctType,string strRegister)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_GetTxTransGstInfo";
		    sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int,4));
			// Here the account type goes out as a one-character VarChar, whereas the transfer and
			// count methods send it as TinyInt, so callers pass the same string either way.
			sqlCmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.VarChar,1));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int,4));
			sqlCmd.Parameters["@mp_acct"].Value=strAcct;
			sqlCmd.Parameters["@mp_accttype"].Value=strAcctType;
			sqlCmd.Parameters["@mp_register"].Value=strRegister;
			string str="";
			sqlCmd.Connection.Open();
			try
			{
				// As in IfExistSdpLockLocalhostDA, no row gives a wrapped exception and a NULL
				// value gives an empty string.
				str=sqlCmd.ExecuteScalar().ToString();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				sqlCmd.Connection.Close();
			}
			return str;
		}
		#endregion
        #endregion
        #region 判断卡号是否存在于list表中
		/// <summary>
		/// Sends a card number to the bad-card procedure and returns its scalar result as an int.
		/// </summary>
		public int IfExistInBadNoFormDA(string strCardNo)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_Cashier_p_IfBadCardNo";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_CardNo",SqlDbType.VarChar,30));
			sqlCmd.Parameters["@mp_CardNo"].Value=strCardNo;
			sqlCmd.Connection.Open();
			// Left unassigned on purpose: every path that reaches the return passes through the
			// assignment, because the catch always throws.
			int intRecord;
			try
			{
				// Going through ToString accepts any integer scalar, so a count of 3 becomes "3"
				// and then 3. A NULL scalar becomes "" and raises FormatException, and no rows at
				// all raises NullReferenceException; both are wrapped.
				intRecord=Convert.ToInt32(sqlCmd.ExecuteScalar().ToString());
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				sqlCmd.Connection.Close();
			}
			return intRecord;
		}
        #endregion
		#region 获得code说明及类别和类别
		//获得code说明及类别和类别
		public string[] GetTrnCfgDescpByCodeDA(string strCode,string strRunType)
		{
			// Sends the code as SmallInt, so the string must parse within -32768 to 32767. Returns
			// { description, type, extra code } read from outputs, each an empty string when NULL.
			// The type and extra-code outputs hold at most three characters.
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_GetTrnCfgDescpByCode";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_Code",SqlDbType.SmallInt));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_RunType",SqlDbType.VarChar,1));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_Descp",SqlDbType.VarChar,100));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_Type",SqlDbType.VarChar,3));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_ExCode",SqlDbType.VarChar,3));
			sqlCmd.Parameters["@mp_Code"].Value=strCode;
			sqlCmd.Parameters["@mp_RunType"].Value=strRunType;
			sqlCmd.Parameters["@mp_Descp"].Direction=ParameterDirection.Output;
			sqlCmd.Parameters["@mp_Type"].Direction=ParameterDirection.Output;
			sqlCmd.Parameters["@mp_ExCode"].Direction=ParameterDirection.Output;
			string strDisp="";
			string strType="";
			string strExcode="";
			sqlCmd.Connection.Open();
			try
			{
				sqlCmd.ExecuteNonQuery();
				strDisp=sqlCmd.Parameters["@mp_Descp"].Value.ToString();
				strType=sqlCmd.Parameters["@mp_Type"].Value.ToString();
				strExcode=sqlCmd.Parameters["@mp_ExCode"].Value.ToString();
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				sqlCmd.Connection.Close();
			}
			// The order is description, type, extra code, matching the read order above.
			string[]strArr=new string[]{strDisp,strType,strExcode};
			return strArr;

		}
		#endregion
		#region 判断acct是否存在于交易表中
		/// <summary>
		/// Returns the procedure's scalar for a register number as an int; the register is the only
		/// key sent.
		/// </summary>
		public int IfExistAccountInTransByRegisterDA(string strRegister)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_IfExistTransItem";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int,4));
			sqlCmd.Parameters["@mp_register"].Value=strRegister;
			int intRecord=0;
			sqlCmd.Connection.Open();
			try
			{
				intRecord=Convert.ToInt32(sqlCmd.ExecuteScalar().ToString());
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				sqlCmd.Connection.Close();
			}
			return intRecord;
		}
		#endregion

		#region 获得团体中除当前reserv_member以外人的数量
		/// <summary>
		/// Returns the procedure's scalar for a group account as an int, with the same null and
		/// conversion behaviour as the other count methods.
		/// </summary>
		public int GetCurGuestNumberInGrpDA(string strAcct)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_IfExistGuestInGrp";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int,4));
			sqlCmd.Parameters["@mp_acct"].Value=strAcct;
			int intRecord=0;
			sqlCmd.Connection.Open();
			try
			{
				intRecord=Convert.ToInt32(sqlCmd.ExecuteScalar().ToString());
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				sqlCmd.Connection.Close();
			}
			return intRecord;
		}
		#endregion
		#region 通过帐户号获得transItem的记录数
		/// <summary>
		/// Takes the same three keys as GetTransItemNumberByFolioDA, without the folio, and returns
		/// the procedure's scalar as an int.
		/// </summary>
		public int GetTransItemNumberDA(string strRegister,string strAcct,string strAcctType)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_IfExistTransItem_GetNumber";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int,4));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int,4));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
			sqlCmd.Parameters["@mp_register"].Value=strRegister;
			sqlCmd.Parameters["@mp_acct"].Value=strAcct;
			sqlCmd.Parameters["@mp_accttype"].Value=strAcctType;
			int intRecord=0;
			sqlCmd.Connection.Open();
			try
			{
				intRecord=Convert.ToInt32(sqlCmd.ExecuteScalar().ToString());
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				sqlCmd.Connection.Close();
			}
			return intRecord;
		}
		#endregion

		#region 通过帐户号和folioType获得transItem的记录数
		/// <summary>
		/// Adds a one-character folio to the register, account and type keys. The parameters are
		/// added in a different order from GetTransItemNumberDA, which does not matter because
		/// SqlClient sends stored-procedure parameters by name.
		/// </summary>
		public int GetTransItemNumberByFolioDA(string strRegister,string strAcct,string strAcctType,string strFolio)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_IfExistAccountInTransByFolio";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int,4));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int,4));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_folio",SqlDbType.VarChar,1));
			sqlCmd.Parameters["@mp_acct"].Value=strAcct;
			sqlCmd.Parameters["@mp_accttype"].Value=strAcctType;
			sqlCmd.Parameters["@mp_register"].Value=strRegister;
			sqlCmd.Parameters["@mp_folio"].Value=strFolio;
			int intRecord=0;
			sqlCmd.Connection.Open();
			try
			{
				intRecord=Convert.ToInt32(sqlCmd.ExecuteScalar().ToString());
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				sqlCmd.Connection.Close();
			}
			return intRecord;
		}
		#endregion
        #region 房已经入住其它人
		/// <summary>
		/// Room is sized to six characters here, while the transfer method allows ten, so a longer
		/// room string is truncated before the check.
		/// </summary>
		public int IfExistOtherOneInRoomDA(string strRoom)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_IfExistOtherOneInRoom";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,6));
			sqlCmd.Parameters["@mp_room"].Value=strRoom;
			int intRecord=0;
			sqlCmd.Connection.Open();
			try
			{
				intRecord=Convert.ToInt32(sqlCmd.ExecuteScalar().ToString());
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			finally
			{
				sqlCmd.Connection.Close();
			}
			return intRecord;
		}
		#endregion
		#region 账户查询 取得团队账户全部记录
		/// <summary>
		/// Fills a DataSet with one page of group accounts matching the filters. Page number, page
		/// size and strGstAcct arrive as strings and must parse as integers at execution. The dates
		/// are sent as ten-character strings and are not validated here.
		/// </summary>
		public DataSet GetGrpProfileListDA(string strStatus,string strGrpName,string strArrDate1,string strArrDate2
			,string strDptDate1,string strDptDate2,string strCompanyName,string strPageNum,string strPageRows,string strCronum,string strGstAcct)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_GetGrpProfileListByAcctType";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_status",SqlDbType.VarChar,10));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_name",SqlDbType.NVarChar,60));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_arrdate1",SqlDbType.VarChar,10));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_arrdate2",SqlDbType.VarChar,10));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_dptdate1",SqlDbType.VarChar,10));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_dptdate2",SqlDbType.VarChar,10));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_companyname",SqlDbType.VarChar,60));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_pageNumber",SqlDbType.Int,4));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_pageRows",SqlDbType.Int,4));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_cronum",SqlDbType.VarChar,15));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_gstAcct",SqlDbType.Int,4));
			sqlCmd.Parameters["@mp_status"].Value=strStatus;
			sqlCmd.Parameters["@mp_name"].Value=strGrpName;
			sqlCmd.Parameters["@mp_arrdate1"].Value=strArrDate1;
			sqlCmd.Parameters["@mp_arrdate2"].Value=strArrDate2;
			sqlCmd.Parameters["@mp_dptdate1"].Value=strDptDate1;
			sqlCmd.Parameters["@mp_dptdate2"].Value=strDptDate2;
			sqlCmd.Parameters["@mp_companyname"].Value=strCompanyName;
			sqlCmd.Parameters["@mp_pageNumber"].Value=strPageNum;
			sqlCmd.Parameters["@mp_pageRows"].Value=strPageRows;
			sqlCmd.Parameters["@mp_cronum"].Value=strCronum;
			sqlCmd.Parameters["@mp_gstAcct"].Value=strGstAcct;
			// There is no explicit Open: Fill opens a closed connection and closes it again
			// afterwards, while a connection that is already open would stay open.
			commandAdp.SelectCommand=sqlCmd;
			DataSet ds=new DataSet();
			try
			{
				commandAdp.Fill(ds);		
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			// The DataSet holds every result set the procedure returns, under the default table
			// names Table, Table1 and so on.
			return ds;
		}
		#endregion
		#region 取得个人账户全部记录
		/// <summary>
		/// Works like GetGrpProfileListDA, with an added room filter sized to 100 characters.
		/// </summary>
		public DataSet GetGstProfileListDA(string strStatus,string strGstName,string strRoom,string strArrDate1,string strArrDate2
			,string strDptDate1,string strDptDate2,string strCompanyName,string strPageNum,string strPageRows,string strCronum,string strGstAcct)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_GetGstProfileListByAcctType";
			sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_status",SqlDbType.VarChar,10));
		    // Room is wider here than in the single-room methods, which size it to six or ten
		    // characters.
		    sqlCmd.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,100));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_name",SqlDbType.NVarChar,60));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_arrdate1",SqlDbType.VarChar,10));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_arrdate2",SqlDbType.VarChar,10));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_dptdate1",SqlDbType.VarChar,10));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_dptdate2",SqlDbType.VarChar,10));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_companyname",SqlDbType.VarChar,60));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_pageNumber",SqlDbType.Int,4));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_pageRows",SqlDbType.Int,4));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_cronum",SqlDbType.VarChar,15));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_gstAcct",SqlDbType.Int,4));
			sqlCmd.Parameters["@mp_status"].Value=strStatus;
			sqlCmd.Parameters["@mp_room"].Value=strRoom;
			sqlCmd.Parameters["@mp_name"].Value=strGstName;
			sqlCmd.Parameters["@mp_arrdate1"].Value=strArrDate1;
			sqlCmd.Parameters["@mp_arrdate2"].Value=strArrDate2;
			sqlCmd.Parameters["@mp_dptdate1"].Value=strDptDate1;
			sqlCmd.Parameters["@mp_dptdate2"].Value=strDptDate2;
			sqlCmd.Parameters["@mp_companyname"].Value=strCompanyName;
			sqlCmd.Parameters["@mp_pageNumber"].Value=strPageNum;
			sqlCmd.Parameters["@mp_pageRows"].Value=strPageRows;
			sqlCmd.Parameters["@mp_cronum"].Value=strCronum;
			sqlCmd.Parameters["@mp_gstAcct"].Value=strGstAcct;
			commandAdp.SelectCommand=sqlCmd;
			DataSet ds=new DataSet();
			try
			{
				commandAdp.Fill(ds);		
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return ds;
		}
		#endregion
		#region 取得unitGst信息
		/// <summary>
		/// Fills a DataSet for a room and register through the shared adapter. As with the other
		/// listings, Fill opens and closes the connection rather than this method, and errors from
		/// Fill are wrapped.
		/// </summary>
		public DataSet GetUnitGstListDA(string strRoom,string strRegister)
		{
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.Connection=con;
			sqlCmd.CommandText="hy2005_cashier_p_GetUnitGstList";
		    sqlCmd.CommandType=CommandType.StoredProcedure;
			sqlCmd.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,6));
			sqlCmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int,4));
			sqlCmd.Parameters["@mp_room"].Value=strRoom;
			sqlCmd.Parameters["@mp_register"].Value=strRegister;
			commandAdp.SelectCommand=sqlCmd;
			DataSet ds=new DataSet();
			try
			{
				commandAdp.Fill(ds);		
			}
			catch(Exception ex)
			{
				throw new ApplicationException(ex.ToString());
			}
			return ds;
		}        
		#endregion
	}
}
