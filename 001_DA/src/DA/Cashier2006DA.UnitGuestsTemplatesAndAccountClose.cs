/*
 * Gives callers typed access to SQL Server stored procedures for room guest lists, share settings,
 * posting templates, check-out cancellation, account freezing and release, room inspection
 * messages, system codes and room fees. Every method builds a fresh SqlCommand on the class's
 * shared connection `con`, binds its string arguments to typed parameters, and runs one stored
 * procedure. Methods that return a DataSet hand the command to the shared adapter `commandAdp`,
 * whose Fill opens and closes a closed connection itself; the others open `con` themselves and
 * close it in a finally block. Failures inside the try blocks are rethrown as ApplicationException
 * whose message is the full text of the original exception. The methods do not call each other and
 * share only `con` and `commandAdp`, so one instance must not run two of them at once.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace DA
{
	public partial class Cashier2006DA : System.IDisposable
	{
		/// <summary>
		/// 获取指定房号所有房单GST信息
		/// </summary>
		/// <param name="strRoom"></param>
		/// <param name="strRegister"></param>
		/// <returns></returns>
		public DataSet GetUnitGstListInRoomDA(string strRoom,string strRegister)
		{
			// Returns the procedure's result sets for one room and register; Fill names them
			// Table, Table1 and so on in order, so callers reading Tables[0] get the first set.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_GetUnitGstListInRoom";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			// The room parameter has size 6, so a longer string is cut to its first 6 characters
			// when sent; the register arrives as a string and is converted to int only when the
			// command runs, so a non-numeric value fails then and is rethrown below.
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_room",SqlDbType.VarChar,6));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_register",SqlDbType.Int));
			tSqlCmm.Parameters ["@mp_room"].Value =strRoom;
			tSqlCmm.Parameters ["@mp_register"].Value =strRegister;
			// The shared adapter's SelectCommand is replaced on each call, so the adapter always
			// runs the command set most recently; two overlapping calls on one instance would race
			// on it.
			commandAdp.SelectCommand=tSqlCmm;
			DataSet Mytemp=new DataSet ();
			try
			{
				// Fill opens `con` if it is closed and closes it again afterwards, which is why
				// this method, unlike the scalar ones, has no Open or Close of its own; if `con`
				// was already open, Fill leaves it open.
				commandAdp.Fill (Mytemp);
			}
			catch(Exception exp)
			{
				// The original exception is not kept as InnerException; its type, message and
				// stack trace survive only as text in the new message.
				throw (new ApplicationException ( exp.ToString ()));
			}
			return Mytemp;
		}

		/// <summary>
		/// 获取指定房号的房单数量
		/// </summary>
		/// <param name="strRoom"></param>
		/// <param name="strRegister"></param>
		/// <returns></returns>
		public int GetUnitGstNumberDA(string strRoom,string strRegister)
		{
			// Uses the same room and register binding as the guest list query above, but reads a
			// single count instead of a DataSet.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_GetUnitGstNum";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_room",SqlDbType.VarChar,6));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_register",SqlDbType.Int));
			tSqlCmm.Parameters ["@mp_room"].Value =strRoom;
			tSqlCmm.Parameters ["@mp_register"].Value =strRegister;
			
			int strLinkRsvNum=0;
			// Open is called before the try, so a failure to open reaches the caller as the
			// original exception rather than ApplicationException, and the finally does not run;
			// if `con` is already open, Open throws InvalidOperationException.
			con.Open ();
			try
			{
				// ExecuteScalar reads the first column of the first row and its text goes through
				// Convert.ToInt32, so a value of 3 returns 3, while a NULL (text "") or no row at
				// all (null, so ToString throws) ends in the ApplicationException below.
				strLinkRsvNum=Convert.ToInt32 (tSqlCmm.ExecuteScalar ().ToString ());
			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				// Closing in finally leaves `con` in the closed state that the next method's Open
				// requires, even when the query fails.
				con.Close ();
			}
			return strLinkRsvNum;
		}

		/// <summary>
		/// 根据房号获得当前分摊设置
		/// </summary>
		/// <param name="strRoom"></param>
		/// <returns></returns>
		public string GetUnitGstSharDA(string strRoom)
		{
			// Only the room is sent; the share setting comes back as the first column of the first
			// row, turned into text.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_GetUnitGstShare";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_room",SqlDbType.VarChar,6));
			tSqlCmm.Parameters ["@mp_room"].Value =strRoom;
			string strToalTemp="";
			con.Open ();
			try
			{
				// A NULL first column gives an empty string, since DBNull converts to ""; an empty
				// result set gives null and ends in the ApplicationException.
				strToalTemp=tSqlCmm.ExecuteScalar ().ToString ();
			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
			return strToalTemp;
		}

		/// <summary>
		/// 调整房价设置
		/// </summary>
		/// <param name="strUserID"></param>
		/// <param name="strModule"></param>
		/// <param name="strClerk"></param>
		/// <param name="strShare"></param>
		/// <returns></returns>
		public string ModifyUnitRoomPriceDA(string strUserID,string strModule,string strClerk,string strShare)
		{
			// Updates the share rate through the procedure and returns the text it writes into
			// @mp_error.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_rsvbill_p_update_sharerate";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_userid",SqlDbType.VarChar,20));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_Module",SqlDbType.VarChar,10));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_Clerk",SqlDbType.VarChar,4));
			// @mp_share is Int while strShare is a string; the conversion happens when the command
			// runs, so "2" is sent as 2 and a value that is not a whole number fails there.
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_share",SqlDbType.Int));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_error",SqlDbType.VarChar,60));//数据表参数
			tSqlCmm.Parameters ["@mp_userid"].Value =strUserID;
			tSqlCmm.Parameters ["@mp_Module"].Value =strModule;
			tSqlCmm.Parameters ["@mp_Clerk"].Value =strClerk;
			tSqlCmm.Parameters ["@mp_share"].Value =strShare;
			// Only @mp_error is an output; its size of 60 limits how much text the procedure can
			// return through it.
			tSqlCmm.Parameters ["@mp_error"].Direction =ParameterDirection.Output ;
			string strReturn="";
			con.Open ();
			try
			{
				tSqlCmm.ExecuteNonQuery();
				// The output value is read only after ExecuteNonQuery has finished; if the
				// procedure leaves it unset it is DBNull and the method returns an empty string.
				strReturn=tSqlCmm.Parameters["@mp_error"].Value.ToString ();

			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
			return strReturn;
		}

		/// <summary>
		/// 查询指定状态团队主账的相关信息
		/// </summary>
		/// <param name="m_strRoom"></param>
		/// <param name="m_strGstName"></param>
		/// <param name="m_strGrpName"></param>
		/// <param name="m_strArrDate1"></param>
		/// <param name="m_strArrDate2"></param>
		/// <param name="m_strDptDate1"></param>
		/// <param name="m_strDptDate2"></param>
		/// <param name="m_strStatus"></param>
		/// <param name="m_strAcct"></param>
		/// <param name="m_strRegister"></param>
		/// <param name="m_strAcctType"></param>
		/// <param name="m_strWhereSql"></param>
		/// <returns></returns>
		public DataSet GetBatchGstListDA(string m_strRoom,string m_strGstName,string m_strGrpName,string m_strArrDate1,string m_strArrDate2,string m_strDptDate1,string m_strDptDate2,string m_strStatus,string m_strAcct,string m_strRegister,string m_strAcctType,string m_strWhereSql)
		{
			//初始化
			SqlCommand tSqlCmm=new SqlCommand ();
			// All twelve filter values are passed straight through; the procedure decides which of
			// them apply, and this method adds no checks of its own.
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_getcheckoutacctlist";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_room",SqlDbType.VarChar,100));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_gstame",SqlDbType.VarChar,100));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_grpname",SqlDbType.VarChar,60));//数据表参数
			// Dates travel as VarChar of size 10, so they are sent in whatever format the caller
			// uses, and anything beyond 10 characters is cut off.
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_arrdate1",SqlDbType.VarChar,10));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_arrdate2",SqlDbType.VarChar,10));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_dptdate1",SqlDbType.VarChar,10));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_dptdate2",SqlDbType.VarChar,10));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_status",SqlDbType.VarChar,20));//数据表参数
			// Account and register are Int and account type is TinyInt; the strings are converted
			// when Fill runs the command, so an empty or non-numeric value, or a type outside 0 to
			// 255, makes the method throw ApplicationException.
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_acct",SqlDbType.Int));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_register",SqlDbType.Int));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_accttype",SqlDbType.TinyInt));//数据表参数
			// m_strWhereSql is handed to the procedure unchanged as text of up to 3000 characters;
			// how it is applied is decided inside the procedure.
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_sqlstr",SqlDbType.VarChar,3000));//数据表参数
			tSqlCmm.Parameters ["@mp_room"].Value=m_strRoom;
			tSqlCmm.Parameters ["@mp_gstame"].Value =m_strGstName;
			tSqlCmm.Parameters ["@mp_grpname"].Value =m_strGrpName;
			tSqlCmm.Parameters ["@mp_arrdate1"].Value =m_strArrDate1;
			tSqlCmm.Parameters ["@mp_arrdate2"].Value =m_strArrDate2;
			tSqlCmm.Parameters ["@mp_dptdate1"].Value =m_strDptDate1;
			tSqlCmm.Parameters ["@mp_dptdate2"].Value =m_strDptDate2;
			tSqlCmm.Parameters ["@mp_status"].Value =m_strStatus;
			tSqlCmm.Parameters ["@mp_acct"].Value =m_strAcct;
			tSqlCmm.Parameters ["@mp_register"].Value =m_strRegister;
			tSqlCmm.Parameters ["@mp_accttype"].Value =m_strAcctType;
			tSqlCmm.Parameters ["@mp_sqlstr"].Value =m_strWhereSql;
			commandAdp.SelectCommand=tSqlCmm;
			DataSet Mytemp=new DataSet ();
			try
			{
				commandAdp.Fill (Mytemp);
			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			return Mytemp ;
		}

		/// <summary>
		/// 根据转帐模版代码名细列表
		/// </summary>
		/// <param name="strCode"></param>
		/// <returns></returns>
		public DataSet GetPostTemplateDetailFolioListByCodeDA(string strCode)
		{
			//初始化
			SqlCommand tSqlCmm=new SqlCommand ();
			// Template codes are VarChar of size 3, so a longer code is cut to its first 3
			// characters; the detail rows come back through the shared adapter like the other
			// DataSet queries.
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_Cashier_P_GetPostTemplateDetailFolioListByCode";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_Code",SqlDbType.VarChar,3));//数据表参数
			tSqlCmm.Parameters ["@mp_Code"].Value =strCode;
			commandAdp.SelectCommand=tSqlCmm;
			DataSet Mytemp=new DataSet ();
			try
			{
				commandAdp.Fill (Mytemp);
			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			return Mytemp ;
		}

		/// <summary>
		/// 根据转帐模版代码获取控制信息
		/// </summary>
		/// <param name="strCode"></param>
		/// <returns></returns>
		public string GetPostCtrlArrayForTempleteDA(string strCode)
		{
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			// Takes the same 3-character code as the detail list, but the control information
			// comes back as one scalar converted to text.
			tSqlCmm.CommandText="hy2005_cashier_p_GetPostCtrlTemplateByCode";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_code",SqlDbType.VarChar,3));
			tSqlCmm.Parameters ["@mp_code"].Value=strCode;
			string strToalTemp="";
			con.Open ();
			try
			{
				// DBNull in the first column yields "", while no row yields null and the call ends
				// in ApplicationException.
				strToalTemp=tSqlCmm.ExecuteScalar ().ToString ();
			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
			return strToalTemp;
		}

		/// <summary>
		/// 取消离店操作
		/// </summary>
		/// <param name="strRegister"></param>
		/// <param name="strRoom"></param>
		/// <param name="strClerk"></param>
		/// <param name="strModule"></param>
		/// <returns></returns>
		public int CancelCheckOutRoomDA(string strRegister,string strRoom,string strClerk,string strModule)
		{
			// Cancels a check-out for one register and room and returns the status the procedure
			// writes into @mp_success.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_cancelcheckout";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_register",SqlDbType.Int));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_room",SqlDbType.VarChar,10));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));//数据表参数
			// Module is NVarChar, so Unicode text is sent as is, while clerk is VarChar limited to
			// 5 characters here and to 4 in the freeze methods.
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_module",SqlDbType.NVarChar,60));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_success",SqlDbType.TinyInt));//数据表参数
			tSqlCmm.Parameters ["@mp_register"].Value =strRegister;
			tSqlCmm.Parameters ["@mp_room"].Value =strRoom;
			tSqlCmm.Parameters ["@mp_clerk"].Value =strClerk;
			tSqlCmm.Parameters ["@mp_module"].Value =strModule;
			// @mp_success is TinyInt and output only; the method turns it into an int after the
			// call.
			tSqlCmm.Parameters ["@mp_success"].Direction=ParameterDirection.Output ;
			int strReturn=0;
			con.Open ();
			try
			{
				tSqlCmm.ExecuteNonQuery();
				// Convert.ToInt32 works on the text of the output, so a status of 1 returns 1,
				// while an unset (DBNull) status gives "" and a FormatException, which is rethrown
				// as ApplicationException.
				strReturn=Convert .ToInt32 (tSqlCmm.Parameters["@mp_success"].Value.ToString ());

			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
			return strReturn; 
		}

		/// <summary>
		/// 强制取消离店操作
		/// </summary>
		/// <param name="strRegister"></param>
		/// <param name="strRoom"></param>
		/// <param name="strClerk"></param>
		/// <param name="strModule"></param>
		/// <returns></returns>
		public int CancelCheckOutRoomForceDA(string strRegister,string strRoom,string strClerk,string strModule)
		{
			// Matches CancelCheckOutRoomDA in parameters and result handling; only the stored
			// procedure name differs, so a change to one should be checked against the other.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_cancelcheckout_forced";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_register",SqlDbType.Int));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_room",SqlDbType.VarChar,10));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_module",SqlDbType.NVarChar,60));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_success",SqlDbType.TinyInt));//数据表参数
			tSqlCmm.Parameters ["@mp_register"].Value =strRegister;
			tSqlCmm.Parameters ["@mp_room"].Value =strRoom;
			tSqlCmm.Parameters ["@mp_clerk"].Value =strClerk;
			tSqlCmm.Parameters ["@mp_module"].Value =strModule;
			tSqlCmm.Parameters ["@mp_success"].Direction=ParameterDirection.Output ;
			int strReturn=0;
			con.Open ();
			try
			{
				tSqlCmm.ExecuteNonQuery();
				strReturn=Convert .ToInt32 (tSqlCmm.Parameters["@mp_success"].Value.ToString ());

			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
			return strReturn; 
			
		}

		/// <summary>
		/// 得到主账列表
		/// </summary>
		/// <returns></returns>
		public DataSet GetTitleFastSearchMenuDA()
		{
			//初始化
			SqlCommand tSqlCmm=new SqlCommand ();
			// No parameters are bound; the procedure's result sets are returned as they come.
			tSqlCmm.Connection=con;
			
			//定义存储过程
			tSqlCmm.CommandText="hy2005_cashier_p_JZTitleBtFaseSerach";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			DataSet Mytemp=new DataSet ();
			
			//得到数据
			commandAdp.SelectCommand=tSqlCmm;
			try
			{
				commandAdp.Fill (Mytemp);
			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			return Mytemp ;
		}
		/// <summary>
		/// 获取指定预离单的房型
		/// </summary>
		/// <param name="strRoom"></param>
		/// <param name="strRegister"></param>
		/// <returns></returns>
		public string GetRoomTypeForReservationByRegisterDA(string strRoom,string strRegister)
		{
			// Room and register are bound as in the guest list query; the room type comes back as
			// the first column of the first row.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_GetRoomTypeByRegister";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_room",SqlDbType.VarChar,6));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_register",SqlDbType.Int));
			tSqlCmm.Parameters ["@mp_room"].Value =strRoom;
			tSqlCmm.Parameters ["@mp_register"].Value =strRegister;
			string strRoomType="";
			con.Open ();
			try
			{
				// A NULL type gives "", while no matching row makes ToString throw and the caller
				// receives ApplicationException.
				strRoomType=tSqlCmm.ExecuteScalar ().ToString ();
			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
			return strRoomType;
		}
		/// <summary>
		/// 获取当前的套餐名称
		/// </summary>
		/// <param name="strRegister"></param>
		/// <returns></returns>
		public string GetGstPackagesFromReservationDA(string strRegister)
		{
			// Looks up by register alone and returns the package text from the first column of the
			// first row, or "" when that column is NULL.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_GetGstPackageFromReservation";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_Register",SqlDbType.Int));
			tSqlCmm.Parameters ["@mp_Register"].Value =strRegister;
			string strSharePacakge="";
			con.Open ();
			try
			{
				strSharePacakge=tSqlCmm.ExecuteScalar ().ToString ();
			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
			return strSharePacakge;
		}

		/// <summary>
		/// 得到授权人列表
		/// </summary>
		/// <param name="strType"></param>
		/// <returns></returns>
		public DataSet GetAuthorListDA(string strType)
		{
			//初始化
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			
			//定义存储过程
			tSqlCmm.CommandText="hy2005_ar_p_getauthoclerklist";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			// The type is TinyInt, so strType must convert to a whole number from 0 to 255 when
			// Fill runs the command.
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_type",SqlDbType.TinyInt));
			tSqlCmm.Parameters ["@mp_type"].Value =strType;
			commandAdp.SelectCommand=tSqlCmm;
			//定义表
			System.Data.DataSet Mytemp=new System.Data.DataSet ();
			
			//得到数据
			try
			{
				commandAdp.Fill (Mytemp);
			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			return Mytemp ;
		}

		/// <summary>
		/// 挂帐
		/// </summary>
		/// <param name="strAcct"></param>
		/// <param name="strRegister"></param>
		/// <param name="strAcctType"></param>
		/// <param name="strRoom"></param>
		/// <param name="strModule"></param>
		/// <param name="strClerk"></param>
		/// <returns></returns>
		public int AccountCloseDA(string strAcct,string strRegister,string strAcctType,string strRoom,string strModule,string strClerk)
		{
			// Freezes an account by binding account, register, type, room, module and clerk,
			// running the procedure and returning @mp_success as an int.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_frozeacct";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_acct",SqlDbType.Int));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_register",SqlDbType.Int));//数据表参数
			// Account type is TinyInt, so only values from 0 to 255 pass; room is VarChar 10 here,
			// wider than the 6 used by the guest list queries.
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_accttype",SqlDbType.TinyInt));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_room",SqlDbType.VarChar,10));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_module",SqlDbType.NVarChar,60));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_clerk",SqlDbType.VarChar,4));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_success",SqlDbType.TinyInt));//数据表参数
			tSqlCmm.Parameters ["@mp_acct"].Value =strAcct;
			tSqlCmm.Parameters ["@mp_register"].Value =strRegister;
			tSqlCmm.Parameters ["@mp_accttype"].Value =strAcctType;
			tSqlCmm.Parameters ["@mp_room"].Value =strRoom;
			tSqlCmm.Parameters ["@mp_module"].Value =strModule;
			tSqlCmm.Parameters ["@mp_clerk"].Value =strClerk;
			tSqlCmm.Parameters ["@mp_success"].Direction=ParameterDirection.Output ;
			int strReturn=0;
			con.Open ();
			try
			{
				tSqlCmm.ExecuteNonQuery();
				// The status is parsed from the output's text; an unset output ends in
				// ApplicationException rather than the 0 assigned above.
				strReturn=Convert .ToInt32 (tSqlCmm.Parameters["@mp_success"].Value.ToString ());

			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
			return strReturn; 
		}

		/// <summary>
		/// 解帐
		/// </summary>
		/// <param name="strAcct"></param>
		/// <param name="strRegister"></param>
		/// <param name="strAcctType"></param>
		/// <param name="strRoom"></param>
		/// <param name="strModule"></param>
		/// <param name="strClerk"></param>
		/// <returns></returns>
		public int AccountFreeDA(string strAcct,string strRegister,string strAcctType,string strRoom,string strModule,string strClerk)
		{
			// Mirrors AccountCloseDA with the same parameters, sizes and status handling, calling
			// the procedure that releases the freeze.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_canclefrozeacct";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_acct",SqlDbType.Int));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_register",SqlDbType.Int));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_accttype",SqlDbType.TinyInt));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_room",SqlDbType.VarChar,10));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_module",SqlDbType.NVarChar,60));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_clerk",SqlDbType.VarChar,4));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_success",SqlDbType.TinyInt));//数据表参数
			tSqlCmm.Parameters ["@mp_acct"].Value =strAcct;
			tSqlCmm.Parameters ["@mp_register"].Value =strRegister;
			tSqlCmm.Parameters ["@mp_accttype"].Value =strAcctType;
			tSqlCmm.Parameters ["@mp_room"].Value =strRoom;
			tSqlCmm.Parameters ["@mp_module"].Value =strModule;
			tSqlCmm.Parameters ["@mp_clerk"].Value =strClerk;
			tSqlCmm.Parameters ["@mp_success"].Direction=ParameterDirection.Output ;
			int strReturn=0;
			con.Open ();
			try
			{
				tSqlCmm.ExecuteNonQuery();
				// Status parsing works as in the freeze call: 1 from the procedure returns 1, an
				// unset output throws.
				strReturn=Convert .ToInt32 (tSqlCmm.Parameters["@mp_success"].Value.ToString ());

			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
			return strReturn; 
		}

		/// <summary>
		/// 发送查房信息
		/// </summary>
		/// <param name="strUserID"></param>
		/// <param name="strModule"></param>
		/// <param name="strClerk"></param>
		/// <param name="strOperation"></param>
		/// <param name="strRoomArray"></param>
		/// <param name="strSerial"></param>
		/// <param name="strDealName"></param>
		public void SendCheckRoomMsgDA(string strUserID,string strModule,string strClerk,string strOperation,string strRoomArray,string strSerial,string strDealName)
		{
			// Sends a room inspection request; nothing is returned, so success shows only as the
			// absence of an exception.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_rmmanage_p_rminspect";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_userid",SqlDbType.VarChar,20));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_Module",SqlDbType.VarChar,10));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_Clerk",SqlDbType.VarChar,4));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_operation",SqlDbType.TinyInt));//数据表参数
			// Room and serial values are VarChar of size 8000, the largest non-max VarChar size,
			// so longer strings are cut at 8000 characters before reaching the procedure.
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_room",SqlDbType.VarChar,8000));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_serial",SqlDbType.VarChar,8000));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_dealname",SqlDbType.NVarChar,60));
			
			tSqlCmm.Parameters ["@mp_userid"].Value =strUserID;
			tSqlCmm.Parameters ["@mp_Module"].Value =strModule;
			tSqlCmm.Parameters ["@mp_Clerk"].Value =strClerk;
			// Operation is TinyInt, so strOperation must convert to a number from 0 to 255 when
			// the command runs.
			tSqlCmm.Parameters ["@mp_operation"].Value =strOperation;
			tSqlCmm.Parameters ["@mp_room"].Value =strRoomArray;
			tSqlCmm.Parameters ["@mp_serial"].Value =strSerial;
			tSqlCmm.Parameters ["@mp_dealname"].Value =strDealName;
			
			con.Open ();
			try
			{
				// The affected-row count from ExecuteNonQuery is not used.
				tSqlCmm.ExecuteNonQuery();

			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
			
		}
		/// <summary>
		/// 获取系统配置参数的值
		/// </summary>
		/// <param name="strCode"></param>
		/// <returns></returns>
		public string GetCodeValueFromSystemInforDA(string strCode)
		{
			// Reads one system configuration value by code through an output parameter rather than
			// a result set.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_GetCodeBySystemInfo";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_strTemp",SqlDbType.VarChar,30));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_returnValue",SqlDbType.VarChar,100));
			tSqlCmm.Parameters ["@mp_strTemp"].Value=strCode;
			// The output is VarChar 100, so the returned value holds at most 100 characters; if
			// the procedure leaves it unset, DBNull gives "".
			tSqlCmm.Parameters ["@mp_returnValue"].Direction=ParameterDirection.Output ;
			
			string strReturn="";
			con.Open ();
			try
			{
				tSqlCmm.ExecuteNonQuery();
				strReturn=tSqlCmm.Parameters ["@mp_returnValue"].Value.ToString ();

			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
			return strReturn;
		}
		/// <summary>
		/// 获取长住和短住的费用方式
		/// </summary>
		/// <returns></returns>
		public string[] GetLongShortFeeDA()
		{
			// Takes no input; the procedure fills two outputs, a SmallInt code and an NVarChar
			// description.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_GetLongShortFee";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_Code",SqlDbType.SmallInt));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_Descp",SqlDbType.NVarChar,60));
			tSqlCmm.Parameters ["@mp_Code"].Direction =ParameterDirection.Output ;
			tSqlCmm.Parameters ["@mp_Descp"].Direction =ParameterDirection.Output ;
			
			// Index 0 holds the code as text and index 1 the description; a code of 2 gives "2" at
			// index 0, and an unset output becomes "".
			string[] strReturn=new string[]{"",""};
			con.Open ();
			try
			{
				tSqlCmm.ExecuteNonQuery();
				strReturn[0]=tSqlCmm.Parameters ["@mp_Code"].Value.ToString ();
				strReturn[1]=tSqlCmm.Parameters ["@mp_Descp"].Value.ToString();

			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
			return strReturn;
		}

		/// <summary>
		/// 1局账转账凭据数据存入
		/// </summary>
		/// <param name="strTransCode"></param>
		/// <param name="strAmount"></param>
		/// <param name="strRefer"></param>
		/// <param name="strComment"></param>
		/// <param name="strClerk"></param>
		/// <param name="strUserID"></param>
		/// <param name="strAcct"></param>
		/// <param name="strAcctType"></param>
		/// <param name="strRegister"></param>
		/// <param name="strIsAR"></param>
		public void InsertPrnPostTempTableDA(string strTransCode,string strAmount,string strRefer,string strComment,string strClerk,string strUserID,string strAcct,string strAcctType,string strRegister,string strIsAR)
		{
			// Stores one posting row for printing; nothing is returned.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_insertPrnPostTemp";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_transcode",SqlDbType.SmallInt));
			// Amount is sent as text of up to 30 characters, so its format is whatever the caller
			// passes and the procedure interprets it.
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_amount",SqlDbType.VarChar,30));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_refer",SqlDbType.VarChar,30));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_comment",SqlDbType.NVarChar,100));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_clerk",SqlDbType.VarChar,4));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_userid",SqlDbType.VarChar,128));
			// Account and register are Int, account type and the AR flag TinyInt, and the
			// transaction code SmallInt; each string must convert when the command runs, or the
			// call fails with ApplicationException.
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_Acct",SqlDbType.Int));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_AcctType",SqlDbType.TinyInt));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_Register",SqlDbType.Int));//数据表参数
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_IsAR",SqlDbType.TinyInt));
			tSqlCmm.Parameters ["@mp_transcode"].Value =strTransCode;
			tSqlCmm.Parameters ["@mp_amount"].Value =strAmount;
			tSqlCmm.Parameters ["@mp_refer"].Value =strRefer;
			tSqlCmm.Parameters ["@mp_comment"].Value =strComment;
			tSqlCmm.Parameters ["@mp_clerk"].Value =strClerk;
			tSqlCmm.Parameters ["@mp_userid"].Value =strUserID;
			tSqlCmm.Parameters ["@mp_Acct"].Value =strAcct;
			tSqlCmm.Parameters ["@mp_AcctType"].Value =strAcctType;
			tSqlCmm.Parameters ["@mp_Register"].Value =strRegister;
			tSqlCmm.Parameters ["@mp_IsAR"].Value =strIsAR;
			con.Open ();
			
			try
			{
				tSqlCmm.ExecuteNonQuery();

			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
		}

		/// <summary>
		/// 获取房费交易码
		/// </summary>
		/// <param name="strRegister"></param>
		/// <returns></returns>
		public string GetRoomFeeTransCodeForGstDA(string strRegister)
		{
			// Looks up the room-fee transaction code for a register as the first column of the
			// first row.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_GetGstRmFeeTransCode";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_register",SqlDbType.Int));
			tSqlCmm.Parameters ["@mp_register"].Value=strRegister;
			
			con.Open ();
			string strTransCode="1";
			try
			{
				// The "1" set above is replaced here; if no row comes back, ToString throws, so
				// the method fails rather than returning "1".
				strTransCode=tSqlCmm.ExecuteScalar ().ToString ();
			
			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
			return strTransCode;
		}
		/// <summary>
		/// 获取当前房费
		/// </summary>
		/// <param name="strRegister"></param>
		/// <param name="strRealRmFee"></param>
		/// <param name="strRoomFee"></param>
		/// <param name="strAddType"></param>
		/// <returns></returns>
		public string GetRoomFeeForGstDA(string strRegister,string strRealRmFee,string strRoomFee,string strAddType)
		{
			// Passes two fees as text together with the register and a TinyInt add type, and
			// returns the fee the procedure computes, as text.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_GetGstRmFee";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_register",SqlDbType.Int));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_realrmfee",SqlDbType.VarChar,30));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_rmfee",SqlDbType.VarChar,30));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_addrmfee",SqlDbType.TinyInt));
			tSqlCmm.Parameters ["@mp_register"].Value=strRegister;
			tSqlCmm.Parameters ["@mp_realrmfee"].Value =strRealRmFee;
			tSqlCmm.Parameters ["@mp_rmfee"].Value=strRoomFee;
			tSqlCmm.Parameters ["@mp_addrmfee"].Value=strAddType;
			
			con.Open ();
			string strReturnRmfee="";
			try
			{
				// A NULL result gives "", while no row gives ApplicationException.
				strReturnRmfee=tSqlCmm.ExecuteScalar ().ToString ();
			
			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
			return strReturnRmfee;
		}

		/// <summary>
		/// 修改本次房间离店日期
		/// </summary>
		/// <param name="strAcct"></param>
		/// <param name="strAcctType"></param>
		/// <param name="strRegister"></param>
		public void ModifyGstDptDateDA(string strAcct,string strAcctType,string strRegister)
		{
			// Updates the departure date for one account, type and register, and returns nothing.
			SqlCommand tSqlCmm=new SqlCommand ();
			tSqlCmm.Connection=con;
			tSqlCmm.CommandText="hy2005_cashier_p_updateGstDptDate";
			tSqlCmm.CommandType =CommandType.StoredProcedure ;
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_acct",SqlDbType.Int));
			// Account type is bound as Int here, not TinyInt as in the other methods, so any
			// 32-bit whole number is accepted.
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_accttype",SqlDbType.Int));
			tSqlCmm.Parameters .Add (new SqlParameter("@mp_register",SqlDbType.Int));
			tSqlCmm.Parameters ["@mp_acct"].Value =strAcct;
			tSqlCmm.Parameters ["@mp_accttype"].Value=strAcctType;
			tSqlCmm.Parameters ["@mp_register"].Value=strRegister;
			con.Open ();
			try
			{
				// The row count is not used; failure shows only as ApplicationException.
				tSqlCmm.ExecuteNonQuery ();
			}
			catch(Exception exp)
			{
				throw (new ApplicationException ( exp.ToString ()));
			}
			finally
			{
				con.Close ();
			}
		}

	}
}
