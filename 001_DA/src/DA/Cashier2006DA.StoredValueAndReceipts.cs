/*
 * Wraps stored procedures for stored-value card transactions, receipt comments, pre-settlement
 * rollback, guest and room lookups, clerk password checks and guest photos, each in one method on
 * the shared connection field con. Scalar and non-query methods open con themselves and close it
 * in a finally block. Methods that return a DataSet instead point the shared adapter commandAdp at
 * their command and let Fill manage the connection. Almost every failure is rethrown as an
 * ApplicationException whose message is the full text of the original exception. The three
 * count-style methods that return int catch every error and return -1 instead.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace DA
{
	/// <summary>
	/// 收银DA
	/// </summary>
	public partial class Cashier2006DA:IDisposable
	{
		/// <summary>
		/// 写入储值服务
		/// </summary>
		public string InsertTransByMemGiftDA(string strAcct,string strAcctType,string strRegister,string strTransCode,string strAmount,string strCardNo,string strFolio)
		{
			// A new command is built on each call, but every method shares the one connection
			// field con, so calls on the same instance run one after another on that connection.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_insertYKTTrans_insertTransGift";
			cmd.CommandType=CommandType.StoredProcedure;
			// Parameters are declared with SQL types such as Int and Float, while the values
			// assigned below are strings. The provider converts them when the command executes, so
			// strAmount "12.5" becomes the float 12.5. A non-numeric strAcct fails at
			// ExecuteNonQuery, inside the try, and comes back wrapped.
			cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_transcode", SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_amount",SqlDbType.Float));
			cmd.Parameters.Add(new SqlParameter("@mp_cardNo",SqlDbType.VarChar,20));
			// The folio parameter is declared one character wide.
			cmd.Parameters.Add(new SqlParameter("@mp_folio",SqlDbType.VarChar,1));
			cmd.Parameters.Add(new SqlParameter("@mp_retSerial",SqlDbType.Int));

			cmd.Parameters["@mp_acct"].Value=strAcct;
			cmd.Parameters["@mp_accttype"].Value=strAcctType;
			cmd.Parameters["@mp_register"].Value=strRegister;
			cmd.Parameters["@mp_transcode"].Value=strTransCode;
			cmd.Parameters["@mp_amount"].Value=strAmount;
			cmd.Parameters["@mp_cardNo"].Value=strCardNo;
            cmd.Parameters["@mp_folio"].Value = strFolio;
			// The serial number created by the procedure comes back only through this output
			// parameter; the call itself produces no result set that is read.
			cmd.Parameters["@mp_retSerial"].Direction=ParameterDirection.Output;
			// Open sits outside the try, so a connection failure reaches the caller unwrapped and
			// the finally block that closes the connection never runs.
			cmd.Connection.Open();
			string strRes="";
			try
			{			
				cmd.ExecuteNonQuery();
				// If the procedure leaves the output parameter unset, its Value is DBNull, and
				// ToString turns that into an empty string rather than throwing.
				strRes=cmd.Parameters["@mp_retSerial"].Value.ToString();
			}
			catch(Exception theException)
			{
				// ToString on the caught exception keeps its type, message and stack trace inside
				// the new message. The original is not kept as an inner exception, though.
				throw new System.ApplicationException(theException.ToString());
			}
			finally
			{
				// Closing in finally returns con to the closed state that every other method in
				// this class expects before it calls Open.
				cmd.Connection.Close();
			}
			return strRes;
		}
		/// <summary>
		/// 查找储值记录的金额
		/// </summary>
		public string GetTransYKTSaveAmountDA(string strSerial)
		{
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			// All the serials are passed together as one string of up to 8000 characters, and the
			// procedure returns a single amount for the whole list.
			cmd.CommandText="hy2005_cashier_p_insertYKTTrans_GetSaveAmountBySerial";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_seriallist",SqlDbType.VarChar,8000));		
			cmd.Parameters["@mp_seriallist"].Value=strSerial;
			string strRes="";
			cmd.Connection.Open();
			try
			{			
				// ExecuteScalar returns null when the procedure yields no rows, and calling
				// ToString on null throws a NullReferenceException that is rethrown wrapped. A
				// database NULL in the first cell yields an empty string instead.
				strRes=cmd.ExecuteScalar().ToString();				
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			finally
			{
				cmd.Connection.Close();
			}
			return strRes;
		}

		/// <summary>
		/// 帐户储值记录插入
		/// </summary>
		public string InsertTransSaveAmountDA(string strAcct,string strAcctType,string strRegister,string strAmount,string strCardNo,string strFolio,string strClerk)
		{
			// This mirrors InsertTransByMemGiftDA but sends no transaction code and adds the
			// clerk, five characters wide. It returns the new serial as a string in the same way.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_insertYKTTrans_insertTransSaveAmount";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_amount",SqlDbType.Float));
			cmd.Parameters.Add(new SqlParameter("@mp_cardNo",SqlDbType.VarChar,20));
			cmd.Parameters.Add(new SqlParameter("@mp_folio",SqlDbType.VarChar,1));
			cmd.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
			// The output parameter name is lower-case here and must be spelled the same at the
			// Direction line and the read after execution, because both look it up by name.
			cmd.Parameters.Add(new SqlParameter("@mp_retserial",SqlDbType.Int));

			cmd.Parameters["@mp_acct"].Value=strAcct;
			cmd.Parameters["@mp_accttype"].Value=strAcctType;
			cmd.Parameters["@mp_register"].Value=strRegister;
			cmd.Parameters["@mp_amount"].Value=strAmount;
			cmd.Parameters["@mp_cardNo"].Value=strCardNo;
			cmd.Parameters["@mp_folio"].Value=strFolio;
			cmd.Parameters["@mp_clerk"].Value=strClerk;
			cmd.Parameters["@mp_retserial"].Direction=ParameterDirection.Output;
			string strRes="";
			cmd.Connection.Open();
			try
			{			
				cmd.ExecuteNonQuery();
				strRes=cmd.Parameters["@mp_retserial"].Value.ToString();
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			finally
			{
				cmd.Connection.Close();
			}
			return strRes;
		}

		/// <summary>
		/// 通过发票号取得储值记录
		/// </summary>
		public string GetCancelReceiptYKTSerialDA(string strReceiptNo,string strCardNo,string strType)
		{
			// The receipt number, card number and a small type code pick out a stored-value
			// record. Its serial comes back as text from the first cell of the result.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_insertYKTTrans_cancelYKTGetSerial";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_receiptno",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_cardno",SqlDbType.VarChar,20));
			// TinyInt holds 0 to 255, so a strType outside that range or non-numeric fails
			// conversion when the command executes.
			cmd.Parameters.Add(new SqlParameter("@mp_type",SqlDbType.TinyInt));

			cmd.Parameters["@mp_receiptno"].Value=strReceiptNo;
			cmd.Parameters["@mp_cardno"].Value=strCardNo;
			cmd.Parameters["@mp_type"].Value=strType;
			string strRes="";
			cmd.Connection.Open();
			try
			{			
				strRes=cmd.ExecuteScalar().ToString();				
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			finally
			{
				cmd.Connection.Close();
			}
			return strRes;
		}

		/// <summary>
		/// 通过序列号写储值作废记录
		/// </summary>
		public void CancelReceiptTransYKTBySerialDA(string strSerial,string strType)
		{
			// Takes one serial string of up to 8000 characters plus the same TinyInt type code as
			// the lookup above. It writes the cancellation and returns nothing, so only a thrown
			// exception signals failure.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_insertYKTTrans_cancelYKTTransBySerial";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_serial",SqlDbType.VarChar,8000));
			cmd.Parameters.Add(new SqlParameter("@mp_type",SqlDbType.TinyInt));
			cmd.Parameters["@mp_serial"].Value=strSerial;
			cmd.Parameters["@mp_type"].Value=strType;
			cmd.Connection.Open();
			try
			{			
				cmd.ExecuteNonQuery();				
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			finally
			{
				cmd.Connection.Close();
			}
		}
		/// <summary>
		/// 查询帐户的会员卡号
		/// </summary>
		public string GetGstMemCardNoDA(string strAcct)
		{
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			// Looks up the member card number for an account. An account with no row makes
			// ExecuteScalar return null, which surfaces as a wrapped exception, not as an empty
			// string.
			cmd.CommandText="hy2005_cashier_p_insertYKTTrans_GetGstMemCard";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			cmd.Parameters["@mp_acct"].Value=strAcct;
			string strRes="";
			cmd.Connection.Open();
			try
			{			
				strRes=cmd.ExecuteScalar().ToString();
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			finally
			{
				cmd.Connection.Close();
			}
			return strRes;
		}
		/// <summary>
		/// 判断帐户是否属于团队
		/// </summary>
		public string GetGstIsInGrpDA(string strRegister)
		{
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_IsGstInGrp";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			cmd.Parameters["@mp_register"].Value=strRegister;
			// The result is whatever text the procedure puts in the first cell. On any failure the
			// method throws, so the initial "0" is not what a caller receives.
			string strRes="0";
			cmd.Connection.Open();
			try
			{			
				strRes=cmd.ExecuteScalar().ToString();
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			finally
			{
				cmd.Connection.Close();
			}
			return strRes;
		}
		/// <summary>
		/// 获取账户列表方法(合账团队子成员专用)
		/// </summary>
		public DataSet GetMoreGstProfileForHeZhangDA(string strRoom,string strName,string strArrDate1,string strArrDate2,string strDptDate1,string strDptDate2,string strGrpName,string strCompanyName,string strCronum,string strGstAcct,string strMainRegister)
		{
			// This search takes eleven filters: room, name, arrival and departure date ranges,
			// group, company, a number field, guest account and main register. Dates travel as
			// strings of up to 10 characters and are interpreted by the procedure.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_GetMoreGstProfileListForHeZhang";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,100));
			cmd.Parameters.Add(new SqlParameter("@mp_name",SqlDbType.NVarChar,60));
			cmd.Parameters.Add(new SqlParameter("@mp_arrdate1",SqlDbType.VarChar,10));
			cmd.Parameters.Add(new SqlParameter("@mp_arrdate2",SqlDbType.VarChar,10));
			cmd.Parameters.Add(new SqlParameter("@mp_dptdate1",SqlDbType.VarChar,10));
			cmd.Parameters.Add(new SqlParameter("@mp_dptdate2",SqlDbType.VarChar,10));
			cmd.Parameters.Add(new SqlParameter("@mp_grpname",SqlDbType.NVarChar,60));
			cmd.Parameters.Add(new SqlParameter("@mp_companyname",SqlDbType.VarChar,60));
			cmd.Parameters.Add(new SqlParameter("@mp_cronum",SqlDbType.VarChar,15));
            cmd.Parameters.Add(new SqlParameter("@mp_gstAcct", SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_mainRegister", SqlDbType.Int));
			cmd.Parameters["@mp_room"].Value=strRoom;
			cmd.Parameters["@mp_name"].Value=strName;
			cmd.Parameters["@mp_arrdate1"].Value=strArrDate1;
			cmd.Parameters["@mp_arrdate2"].Value=strArrDate2;
			cmd.Parameters["@mp_dptdate1"].Value=strDptDate1;
			cmd.Parameters["@mp_dptdate2"].Value=strDptDate2;
			cmd.Parameters["@mp_grpname"].Value=strGrpName;
			cmd.Parameters["@mp_companyname"].Value=strCompanyName;
			cmd.Parameters["@mp_cronum"].Value=strCronum;
			cmd.Parameters["@mp_gstAcct"].Value=strGstAcct;
            cmd.Parameters["@mp_mainRegister"].Value = strMainRegister;
			DataSet retds=new DataSet();
			// The shared adapter's SelectCommand is replaced on every DataSet call, so the adapter
			// always holds the command of the most recent query.
			commandAdp.SelectCommand=cmd;
			try
			{
				// Fill opens con if it is closed and closes it again afterwards, which is why this
				// method never calls Open or Close itself. Each result set becomes a table named
				// Table, Table1 and so on.
				commandAdp.Fill(retds);
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			return retds;
		}
		/// <summary>
		/// 通过registeno获取相应入住记录相应的服务类型
		/// </summary>
		public DataSet GetUnitBillBySerialDA(string strRegister)
		{
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_Cashier_P_GetUnitBillBySerial";
			cmd.CommandType=CommandType.StoredProcedure;
			// Unlike the other register parameters, which are Int, this one is a string of up to
			// 8000 characters. A caller can therefore pass text the procedure reads as more than
			// one register.
			cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.VarChar,8000));
			cmd.Parameters["@mp_register"].Value=strRegister;
			DataSet retds=new DataSet();
			commandAdp.SelectCommand=cmd;
			try
			{
				commandAdp.Fill(retds);
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			return retds;
		}
        
		/// <summary>
		/// 写入储值卡发票号
		/// </summary>
		public void UpDateReceiptYKTCardNoDA(string strReceiptNo,string strYKTCardNo,string strIsGrpCard)
		{
			// Writes the stored-value card number onto a receipt. The group-card flag is a
			// TinyInt, so strIsGrpCard must convert to a value from 0 to 255.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_insertYKTTrans_UpDateReceipt";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_receiptno",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_yktcardno",SqlDbType.VarChar,20));
			cmd.Parameters.Add(new SqlParameter("@mp_isgrpcard",SqlDbType.TinyInt));

			cmd.Parameters["@mp_receiptno"].Value=strReceiptNo;
			cmd.Parameters["@mp_yktcardno"].Value=strYKTCardNo;
			cmd.Parameters["@mp_isgrpcard"].Value=strIsGrpCard;
			cmd.Connection.Open();
			try
			{			
				cmd.ExecuteNonQuery();				
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			finally
			{
				cmd.Connection.Close();
			}
		}
		/// <summary>
		///通过账单号获取会员卡号和交通卡号
		/// </summary>
		public DataSet GetMemCardInforByInvoiceDA(string strReceiptNo)
		{
			// Returns the member card and transport card details for one receipt number, as rows
			// filled by the shared adapter.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_insertYKTTrans_GetMemCardInforByInvoice";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_receiptno",SqlDbType.Int));
			cmd.Parameters["@mp_receiptno"].Value=strReceiptNo;
			DataSet retds=new DataSet();
			commandAdp.SelectCommand=cmd;
			try
			{
				commandAdp.Fill(retds);
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			return retds;
		}
		/// <summary>
		/// 判断POSTING是否账户有交通卡储值卡扣款
		/// </summary>
		public int GetIfExistDebitTransForYKTDA(string strAcct,string strAcctType,string strRegister)
		{
			// Reports whether the account has stored-value debit postings as an integer count or
			// flag taken from the first cell.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_IfExistDebitTransForYKT";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			cmd.Parameters["@mp_acct"].Value=strAcct;
			cmd.Parameters["@mp_accttype"].Value=strAcctType;
			cmd.Parameters["@mp_register"].Value=strRegister;
			int intRes=-1;
			cmd.Connection.Open();
			try
			{			
				intRes=Convert.ToInt32(cmd.ExecuteScalar().ToString());				
			}
			catch
			{
				intRes=-1;
			}
			finally
			{
				cmd.Connection.Close();
			}
			return intRes;
		}
		/// <summary>
		/// 判断POSTING是否顺序号有交通卡储值卡扣款
		/// </summary>
		public int GetIfExistDebittransForYKTBySerialDA(string strSerial)
		{
			// This is the serial-based version of the debit check above. Its list parameter holds
			// up to 4000 characters, half the size of the serial lists used by the stored-value
			// methods.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_IfExistDebitTransForYKTBySerial";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_seriallist",SqlDbType.VarChar,4000));
			cmd.Parameters["@mp_seriallist"].Value=strSerial;
			int intRes=-1;
			cmd.Connection.Open();
			try
			{			
				intRes=Convert.ToInt32(cmd.ExecuteScalar().ToString());				
			}
			catch
			{
				intRes=-1;
			}
			finally
			{
				cmd.Connection.Close();
			}
			return intRes;
		}
		/// <summary>
		/// 通过房号获取同房间客人的信息
		/// </summary>
		public DataSet GetUnitGstByRoomNoDA(string strRoom)
		{
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_GetUnitGstByRoomNo";
			cmd.CommandType=CommandType.StoredProcedure;
			// The room number is limited to six characters here and in the share count below,
			// while the pre-settlement rollback accepts ten.
			cmd.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,6));
			cmd.Parameters["@mp_room"].Value=strRoom;
			commandAdp.SelectCommand=cmd;
			DataSet retds=new DataSet();
			try
			{
				commandAdp.Fill(retds);
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			return retds;
		}			
		/// <summary>
		/// 统计同房间的人员总数
		/// </summary>
		public int GetUnitGstShareCountByRoomDA(string strRoom)
		{
			// Counts the guests sharing a room. A scalar of 3 returns 3, and any failure,
			// including an empty result, returns -1, so callers must treat -1 as an error rather
			// than as a count.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_GetUnitGstShareCountByRoom";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,6));
			cmd.Parameters["@mp_room"].Value=strRoom;
			int intRes=-1;
			cmd.Connection.Open();
			try
			{			
				intRes=Convert.ToInt32(cmd.ExecuteScalar().ToString());				
			}
			catch
			{
				intRes=-1;
			}
			finally
			{
				cmd.Connection.Close();
			}
			return intRes;
		}
		/// <summary>
		/// 判断操作员密码
		/// </summary>
		public string IfCorectPassWordDA(string strClerk,string strPassWord)
		{
			// The clerk code and password are sent as parameters of four and two hundred
			// characters. The procedure decides whether they match, and its first cell comes back
			// as text.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;					
			cmd.CommandText="hy2005_cashier_p_IfCorectPassWord";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,4));
			cmd.Parameters.Add(new SqlParameter("@mp_pass",SqlDbType.VarChar,200));

			cmd.Parameters["@mp_clerk"].Value=strClerk;
			cmd.Parameters["@mp_pass"].Value=strPassWord;
			cmd.Connection.Open();
			string strRes;
			try
			{			
				// A missing row makes ExecuteScalar return null and throws a wrapped exception, so
				// a caller sees an exception rather than a negative answer in that case.
				strRes=cmd.ExecuteScalar().ToString();
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			finally
			{
				cmd.Connection.Close();
			}
			return strRes;
		}


		/// <summary>
		/// 获取账户的预收单列表
		/// </summary>
		public DataSet GetPreReceiptListDA(string strAcct,string strAcctType,string strRegister)
		{
			// Lists the pre-settlement receipts for an account, its account type and register,
			// using the shared adapter.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;					
			cmd.CommandText="hy2005_cashier_p_YuJie_preReceiptList";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));

			cmd.Parameters["@mp_acct"].Value=strAcct;
			cmd.Parameters["@mp_accttype"].Value=strAcctType;
			cmd.Parameters["@mp_register"].Value=strRegister;
			commandAdp.SelectCommand=cmd;
			DataSet retds=new DataSet();
			try
			{
				commandAdp.Fill(retds);
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			return retds;
		}
		/// <summary>
		/// 预结算回退
		/// </summary>
		public int OperBackPreSettledDA(string strAcct,string strRegister,string strInvoice,string strDate,string strAddRmFee,string strRoom,string strClerk)
		{
			// Rolls back a pre-settlement. It sends the account, register, invoice, new date, an
			// add-room-fee mark, room and clerk, and reads the procedure's verdict from an output
			// parameter.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;					
			cmd.CommandText="hy2005_cashier_p_YuJie_backPreSettle";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_invoice",SqlDbType.Int));
			// strDate must be a string the provider can convert to DateTime. A bad value fails at
			// execution and comes back wrapped.
			cmd.Parameters.Add(new SqlParameter("@mp_newDate",SqlDbType.DateTime));
			cmd.Parameters.Add(new SqlParameter("@mp_addRmFeeMark",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,10));
			cmd.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));

			cmd.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.Int));

			cmd.Parameters["@mp_acct"].Value=strAcct;
			cmd.Parameters["@mp_register"].Value=strRegister;
			cmd.Parameters["@mp_invoice"].Value=strInvoice;
			cmd.Parameters["@mp_newDate"].Value=strDate;
			cmd.Parameters["@mp_addRmFeeMark"].Value=strAddRmFee;
			cmd.Parameters["@mp_room"].Value=strRoom;
			cmd.Parameters["@mp_clerk"].Value=strClerk;

			// The procedure reports its outcome only through this output; its meaning is defined
			// by the procedure.
			cmd.Parameters["@mp_success"].Direction=ParameterDirection.Output;
			int intRes=0;
			cmd.Connection.Open();
			try
			{			
				cmd.ExecuteNonQuery();
				// If @mp_success comes back as DBNull, ToString yields an empty string and
				// Convert.ToInt32 throws a FormatException. That exception is wrapped like any
				// other, so 0 is returned only when the procedure itself sets 0.
				intRes=Convert.ToInt32(cmd.Parameters["@mp_success"].Value.ToString());
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			finally
			{
				cmd.Connection.Close();
			}
			return intRes;
		}
		/// <summary>
		/// 获取此房间最后一条预结算记录的结算时间
		/// </summary>
		public string GetMaxCompleteDateFromReceiptDA(string strRegister)
		{
			// Returns the completion time of the register's latest pre-settlement receipt as text
			// in whatever format ToString gives the cell. A DateTime cell is formatted with the
			// current culture.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;					
			cmd.CommandText="hy2005_cashier_p_YuJie_getMaxReceiptNoCompleteDate";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			cmd.Parameters["@mp_register"].Value=strRegister;
			cmd.Connection.Open();
			string strRes;
			try
			{			
				strRes=cmd.ExecuteScalar().ToString();
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			finally
			{
				cmd.Connection.Close();
			}
			return strRes;
		}
		/// <summary>
		/// 插入相片
		/// </summary>
		public void InsertPhotoDA(string strAcct,string strAcctType,string strImgName,byte[] byteImgArray,string strImgSize,string strClerk)
		{
			// Stores one photo. The bytes travel in an Image parameter, and a separate size value
			// is taken from the caller without being compared with byteImgArray.Length.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;					
			cmd.CommandText="hy2005_cashier_p_Photo_insert";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_imageDescp",SqlDbType.VarChar,60));
			cmd.Parameters.Add(new SqlParameter("@mp_imageArray",SqlDbType.Image));
			cmd.Parameters.Add(new SqlParameter("@mp_imageSize",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,4));

			cmd.Parameters["@mp_acct"].Value=strAcct;
			cmd.Parameters["@mp_accttype"].Value=strAcctType;
			// The description is limited to 60 characters.
			cmd.Parameters["@mp_imageDescp"].Value=strImgName;
			cmd.Parameters["@mp_imageArray"].Value=byteImgArray;
			cmd.Parameters["@mp_imageSize"].Value=strImgSize;
			cmd.Parameters["@mp_clerk"].Value=strClerk;

			cmd.Connection.Open();
			try
			{			
				cmd.ExecuteNonQuery();
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			finally
			{
				cmd.Connection.Close();
			}
		}
		/// <summary>
		/// 获取相片列表
		/// </summary>
		public DataSet GetPhotoDA(string strAcct,string strAcctType)
		{
			// Returns the stored photos for an account and account type as DataSet rows. Any image
			// column arrives as byte arrays in the filled table.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_Photo_Select";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.Int));

			cmd.Parameters["@mp_acct"].Value=strAcct;
			cmd.Parameters["@mp_accttype"].Value=strAcctType;
			commandAdp.SelectCommand=cmd;
			DataSet retds=new DataSet();
			try
			{
				commandAdp.Fill(retds);
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			return retds;
		}
		/// <summary>
		/// 获取联房（账户）或团队（账户_负账户）
		/// </summary>
		public DataSet GetLianFangOrGrpListDA(string strAcct,string strAcctType,string strRegister)
		{
			// One procedure serves both linked rooms and groups. The rows returned depend on the
			// account, account type and register passed in.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_GetLianFangOrGrpList";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));

			cmd.Parameters["@mp_acct"].Value=strAcct;
			cmd.Parameters["@mp_accttype"].Value=strAcctType;
			cmd.Parameters["@mp_register"].Value=strRegister;
			commandAdp.SelectCommand=cmd;
			DataSet retds=new DataSet();
			try
			{
				commandAdp.Fill(retds);
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			return retds;
		}
		/// <summary>
		/// 通过发票号获取此发票备注
		/// </summary>
		public string GetCommentByReceiptNoDA(string strReceiptNo)
		{
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_GetCommentByReceiptNo";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_receipt",SqlDbType.Int));
			cmd.Parameters["@mp_receipt"].Value=strReceiptNo;
			string strRes="";
			cmd.Connection.Open();
			try
			{			
				// Trim removes padding from the comment. A receipt with no row still throws,
				// because ToString is called on a null scalar before Trim.
				strRes=(cmd.ExecuteScalar().ToString()).Trim();
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			finally
			{
				cmd.Connection.Close();
			}
			return strRes;
		}
		/// <summary>
		/// 更新发票号备注
		/// </summary>
		public void UpdateCommentByReceiptNoDA(string strReceipt,string strComment)
		{
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_UpdateCommentByReceiptNo";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_receipt",SqlDbType.Int));
			// The comment is Unicode and up to 100 characters, matching the width the lookup above
			// reads back.
			cmd.Parameters.Add(new SqlParameter("@mp_comment",SqlDbType.NVarChar,100));
			cmd.Parameters["@mp_receipt"].Value=strReceipt;
			cmd.Parameters["@mp_comment"].Value=strComment;
			cmd.Connection.Open();
			try
			{			
				cmd.ExecuteNonQuery();
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			finally
			{
				cmd.Connection.Close();
			}
		}
		/// <summary>
		/// 获取客人的消费标记
		/// </summary>
		public string GetGuestConsumMarkDA(string strRegister)
		{
			// Returns the guest's consumption mark as text from the first cell. A database NULL
			// gives an empty string, and no row gives a wrapped exception.
			SqlCommand cmd=new SqlCommand();
			cmd.Connection=con;
			cmd.CommandText="hy2005_cashier_p_GetGuestConsumMark";
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
			cmd.Parameters["@mp_register"].Value=strRegister;
			cmd.Connection.Open();
			string strRes="";
			try
			{			
				strRes=cmd.ExecuteScalar().ToString();
			}
			catch(Exception theException)
			{
				throw new System.ApplicationException(theException.ToString());
			}
			finally
			{
				cmd.Connection.Close();
			}
			return strRes;
		}
	}
}
