/*
 * Each method runs one named SQL Server stored procedure for folio transactions: reading folio
 * items and post-control values, changing folios, transcribing, writing off, updating comments,
 * cancelling a transfer receipt, and saving, deleting or querying post-control details. Every
 * method builds a new SqlCommand of type StoredProcedure on the shared connection con and binds
 * the caller's strings to typed parameters, which ADO.NET converts when the command runs. The
 * DataSet methods hand the command to the shared adapter commandAdp and return what Fill produces.
 * The rest open con, run ExecuteScalar or ExecuteNonQuery, and close con in finally. Errors raised
 * during execution are rethrown as ApplicationException carrying the original exception's text.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DA
{
    public partial class Cashier2006DA : IDisposable
    {
        /// <summary>
        /// Runs hy2005_cashier_p_GetFolioItemForGst through commandAdp and returns each result set
        /// as a table of a new DataSet. Account and register are bound as Int, so a non-numeric
        /// string such as "12A" fails inside the try, while Fill converts it, and surfaces as
        /// ApplicationException. Account type and folio go as one-character VarChar here, whereas
        /// the write methods send account type as TinyInt.
        /// </summary>
        public DataSet GetFolioItemForGstDA(string strAcct, string strRegister, string strAcctType, string strFolio)
        {
            SqlCommand cmd=new SqlCommand();
            cmd.Connection=con;
            cmd.CommandText = "hy2005_cashier_p_GetFolioItemForGst";
            // StoredProcedure makes CommandText a procedure name, so the parameters below are sent
            // by name and their values are never spliced into SQL text.
            cmd.CommandType=CommandType.StoredProcedure;

            cmd.Parameters.Add(new SqlParameter("@mp_Acct",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_Register",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_AcctType",SqlDbType.VarChar,1));
            // A size of 1 caps what is sent for an input VarChar, so a folio value of "AB" reaches
            // the procedure as "A".
            cmd.Parameters.Add(new SqlParameter("@mp_Folio",SqlDbType.VarChar,1));
            

            // Strings are assigned even to Int parameters. ADO.NET converts "1024" to 1024 only
            // when the command executes, so a bad value surfaces at Fill, not on this line.
            cmd.Parameters["@mp_Acct"].Value=strAcct;
            cmd.Parameters["@mp_Register"].Value=strRegister;
            cmd.Parameters["@mp_AcctType"].Value=strAcctType;
            cmd.Parameters["@mp_Folio"].Value=strFolio;
            
            // commandAdp is shared by every DataSet method in this class. Assigning SelectCommand
            // replaces the command an earlier call left there, so it must happen before Fill.
            commandAdp.SelectCommand=cmd;
            DataSet ds=new DataSet();
            
            
            try
            {
                // Fill opens con itself when it is closed and closes it again afterwards. If con
                // is already open, Fill leaves it open. Because of this, the DataSet methods never
                // call Open, unlike the scalar and non-query methods.
                commandAdp.Fill(ds);
            }
            catch(Exception e)
            {
                
                // The new exception's message is e.ToString(), so it holds the original type,
                // message and stack trace as text. The original exception is not attached as
                // InnerException.
                throw new ApplicationException(e.ToString());
            }
            // The DataSet is created per call and belongs to the caller. Fill names multiple
            // result sets Table, Table1 and so on.
            return ds;
        }

        /// <summary>
        /// Returns the first column of the first row from hy2005_cashier_p_GetFolioPostCtrlForGst
        /// as a string. A SQL NULL there arrives as DBNull, whose ToString gives "", so the caller
        /// receives an empty string. If the procedure yields no rows, ExecuteScalar returns null
        /// and the ToString call throws; the catch wraps that as ApplicationException.
        /// </summary>
        public string GetGstFolioPostCtrlDA(string strAcct,string strRegister,string strAcctType)
        {
            SqlCommand cmd=new SqlCommand();
            cmd.Connection=con;
            cmd.CommandText = "hy2005_cashier_p_GetFolioPostCtrlForGst";
            cmd.CommandType=CommandType.StoredProcedure;

            cmd.Parameters.Add(new SqlParameter("@mp_Acct",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_Register",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_AcctType",SqlDbType.VarChar,1));

            cmd.Parameters["@mp_Acct"].Value=strAcct;
            cmd.Parameters["@mp_Register"].Value=strRegister;
            cmd.Parameters["@mp_AcctType"].Value=strAcctType;

            // On success this empty default is always overwritten. Every failure path throws, so
            // the default itself is never returned.
            string strGstFolioPostCtrl="";           
            
            // Open sits before the try, so a failure to open propagates as the raw exception
            // rather than ApplicationException, and the finally block is not reached. Calling Open
            // while con is already open throws InvalidOperationException.
            cmd.Connection.Open();
            try
            {
                strGstFolioPostCtrl=cmd.ExecuteScalar().ToString();//ExecuteScalar 返回CommandText所返回的结果集中的第一行第一列
            }
            catch(Exception e)
            {
                
                throw new ApplicationException(e.ToString());
            }
            finally
            {
                // Closing in finally leaves con closed whether or not the scalar succeeded. The
                // next method's Open depends on this, because Open throws on an already open
                // connection.
                cmd.Connection.Close();
            }
            return strGstFolioPostCtrl;
        }
        
        public int RightMenuChangeFolioDA(string strAcct,string strRegister,string strAcctType,string strRoom,string strFolio1,string strFolio2,string strIfNewFolio,string strSerialList,string strSelectDebit,string strSelectDeposit,string strSelectPayment,string strModule,string strClerk)
        {
            SqlCommand cmd=new SqlCommand();
            cmd.Connection=con;
            cmd.CommandText = "hy2005_cashier_p_trans_chgfolio";
            cmd.CommandType=CommandType.StoredProcedure;

            cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
            cmd.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,10));
            cmd.Parameters.Add(new SqlParameter("@mp_folio1",SqlDbType.VarChar,1));
            cmd.Parameters.Add(new SqlParameter("@mp_folio2",SqlDbType.VarChar,1));
            cmd.Parameters.Add(new SqlParameter("@mp_isnewfolio",SqlDbType.TinyInt));
            // The serial list is one VarChar of up to 8000 characters. Text longer than that is
            // sent only up to 8000 characters.
            cmd.Parameters.Add(new SqlParameter("@mp_seriallist",SqlDbType.VarChar,8000));
            cmd.Parameters.Add(new SqlParameter("@mp_selectdebit",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_selectdeposit",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_selectpayment",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.NVarChar,60));
            cmd.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
            cmd.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));

            cmd.Parameters["@mp_acct"].Value=strAcct;
            cmd.Parameters["@mp_register"].Value=strRegister;
            cmd.Parameters["@mp_accttype"].Value=strAcctType;
            cmd.Parameters["@mp_room"].Value=strRoom;
            cmd.Parameters["@mp_folio1"].Value=strFolio1;
            cmd.Parameters["@mp_folio2"].Value=strFolio2;
            cmd.Parameters["@mp_isnewfolio"].Value=strIfNewFolio;
            cmd.Parameters["@mp_seriallist"].Value=strSerialList;
            cmd.Parameters["@mp_selectdebit"].Value=strSelectDebit;
            cmd.Parameters["@mp_selectdeposit"].Value=strSelectDeposit;
            cmd.Parameters["@mp_selectpayment"].Value=strSelectPayment;
            cmd.Parameters["@mp_module"].Value=strModule;
            cmd.Parameters["@mp_clerk"].Value=strClerk;
            // Setting Output direction makes ADO.NET read this value back after execution. The row
            // count that ExecuteNonQuery returns is discarded, so @mp_success is the method's only
            // result.
            cmd.Parameters["@mp_success"].Direction=ParameterDirection.Output;

            int istrSuccess=0;
            // As in GetGstFolioPostCtrlDA, Open runs outside the try, so an error while opening is
            // not wrapped.
            cmd.Connection.Open();
            try
            {
                cmd.ExecuteNonQuery();
                
                // Output values are filled in only after execution completes, so this read must
                // follow ExecuteNonQuery. A TinyInt 1 becomes "1" and then 1. If the procedure
                // leaves @mp_success unset, Value is DBNull, ToString gives "", and
                // Convert.ToInt32 throws FormatException, which the catch wraps.
                istrSuccess=Convert.ToInt32(cmd.Parameters["@mp_success"].Value.ToString());

            }
            catch(Exception e)
            {
                // Wrapping replaces the exception type, so a caller that catches SqlException will
                // not catch errors from this method.
                throw new ApplicationException(e.ToString());
            }
            finally
            {
                cmd.Connection.Close();
            }
            // The number is passed through unchanged. What 0 or 1 means is defined by the
            // procedure, not by this code.
            return istrSuccess;

        }

        public int RightMenuTransScribeDA(string strAcct,string strRegister,string strAcctType,string strRoom,string strFolio,string strSeriallist,string strAuPerson,string strAuReason,string strSelectDebit,string strSelectDeposit,string strSelectPayment,string strModule,string strClerk)
        {

            SqlCommand cmd=new SqlCommand();
            cmd.Connection=con;
            cmd.CommandText = "hy2005_cashier_p_trans_scribe";
            cmd.CommandType=CommandType.StoredProcedure;

            cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
            cmd.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,10));
            cmd.Parameters.Add(new SqlParameter("@mp_folio",SqlDbType.VarChar,1));
            cmd.Parameters.Add(new SqlParameter("@mp_seriallist",SqlDbType.VarChar,8000));
            cmd.Parameters.Add(new SqlParameter("@mp_auperson",SqlDbType.VarChar,30));
            // AuReason is NVarChar, so Unicode text is kept intact up to 100 characters. AuPerson
            // is a VarChar of 30.
            cmd.Parameters.Add(new SqlParameter("@mp_aureason",SqlDbType.NVarChar,100));
            cmd.Parameters.Add(new SqlParameter("@mp_selectdebit",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_selectdeposit",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_selectpayment",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.NVarChar,60));
            cmd.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
            cmd.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));

            cmd.Parameters["@mp_acct"].Value=strAcct;
            cmd.Parameters["@mp_register"].Value=strRegister;
            cmd.Parameters["@mp_accttype"].Value=strAcctType;
            cmd.Parameters["@mp_room"].Value=strRoom;
            cmd.Parameters["@mp_folio"].Value=strFolio;
            cmd.Parameters["@mp_seriallist"].Value=strSeriallist;
            cmd.Parameters["@mp_auperson"].Value=strAuPerson;
            cmd.Parameters["@mp_aureason"].Value=strAuReason;
            cmd.Parameters["@mp_selectdebit"].Value=strSelectDebit;
            cmd.Parameters["@mp_selectdeposit"].Value=strSelectDeposit;
            cmd.Parameters["@mp_selectpayment"].Value=strSelectPayment;
            cmd.Parameters["@mp_module"].Value=strModule;
            cmd.Parameters["@mp_clerk"].Value=strClerk;
            cmd.Parameters["@mp_success"].Direction=ParameterDirection.Output;

            int istrSuccess=0;
            cmd.Connection.Open();
            try
            {
                cmd.ExecuteNonQuery();
                
                // Like RightMenuChangeFolioDA, this reads the output only after execution, and an
                // unset @mp_success fails with FormatException.
                istrSuccess=Convert.ToInt32(cmd.Parameters["@mp_success"].Value.ToString());

            }
            catch(Exception e)
            {
                throw new ApplicationException(e.ToString());
            }
            finally
            {
                cmd.Connection.Close();
            }
            return istrSuccess;
        }

        public int RightMenuTransUpdateCommentDA(string strAcct,string strRegister,string strAcctType,string strRoom,string strComment1,string strComment2
            ,string strRefer1,string strRefer2,string strSerialList,string strModule,string strClerk)
        {

            SqlCommand cmd=new SqlCommand();
            cmd.Connection=con;
            cmd.CommandText = "hy2005_cashier_p_trans_updatecomment";
            cmd.CommandType=CommandType.StoredProcedure;

            cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
            cmd.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,10));
            // Each comment is NVarChar 100, so anything longer is sent only up to 100 characters.
            cmd.Parameters.Add(new SqlParameter("@mp_comment1",SqlDbType.NVarChar,100));
            cmd.Parameters.Add(new SqlParameter("@mp_comment2",SqlDbType.NVarChar,100));
            cmd.Parameters.Add(new SqlParameter("@mp_refer1",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_refer2",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_seriallist",SqlDbType.VarChar,8000));
            cmd.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.NVarChar,60));
            cmd.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
            cmd.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));

            cmd.Parameters["@mp_acct"].Value=strAcct;
            cmd.Parameters["@mp_register"].Value=strRegister;
            cmd.Parameters["@mp_accttype"].Value=strAcctType;
            cmd.Parameters["@mp_room"].Value=strRoom;
            cmd.Parameters["@mp_comment1"].Value=strComment1;
            cmd.Parameters["@mp_comment2"].Value=strComment2;
            cmd.Parameters["@mp_refer1"].Value=strRefer1;
            cmd.Parameters["@mp_refer2"].Value=strRefer2;
            cmd.Parameters["@mp_seriallist"].Value=strSerialList;
            cmd.Parameters["@mp_module"].Value=strModule;
            cmd.Parameters["@mp_clerk"].Value=strClerk;
            cmd.Parameters["@mp_success"].Direction=ParameterDirection.Output;

            int istrSuccess=0;
            cmd.Connection.Open();
            try
            {
                cmd.ExecuteNonQuery();
                
                istrSuccess=Convert.ToInt32(cmd.Parameters["@mp_success"].Value.ToString());

            }
            catch(Exception e)
            {
                throw new ApplicationException(e.ToString());
            }
            finally
            {
                cmd.Connection.Close();
            }
            return istrSuccess;
        }

        /// <summary>
        /// Passes one serial to hy2005_cashier_p_trans_writeoff_if and returns the first column of
        /// its first row as an int. The serial is bound as Int, so it must be numeric text. The
        /// scalar must be numeric too: 1 gives 1. A SQL NULL becomes "" and makes Convert.ToInt32
        /// throw. No rows makes ExecuteScalar return null, so ToString throws. Both cases come back
        /// as ApplicationException.
        /// </summary>
        public int IfFrontAutoTransferDA(string strSerial)
        {
            SqlCommand cmd=new SqlCommand();
            cmd.Connection=con;
            cmd.CommandText = "hy2005_cashier_p_trans_writeoff_if";
            cmd.CommandType=CommandType.StoredProcedure;

            cmd.Parameters.Add(new SqlParameter("@mp_serial",SqlDbType.Int));

            cmd.Parameters["@mp_serial"].Value=strSerial;

            int intWriteOffIf=0;           
            cmd.Connection.Open();
            try
            {
                intWriteOffIf=Convert.ToInt32(cmd.ExecuteScalar().ToString());
            }
            catch(Exception e)
            {
                throw new ApplicationException(e.ToString());
            }
            finally
            {
                cmd.Connection.Close();
            }
            return intWriteOffIf;

        }

        public int RightMenuTransWriteOffDA(string strAcct,string strRegister,string strAcctType,string strRoom,string strFolio,string strSerialList,string strAuPerson,string strAuReason,string strSelectDebit,string strSelectDeposit,string strSelectPayment,string strModule,string strClerk)
         {
            SqlCommand cmd=new SqlCommand();
            cmd.Connection=con;
            cmd.CommandText = "hy2005_cashier_p_trans_writeoff";
            cmd.CommandType=CommandType.StoredProcedure;

            cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
            cmd.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,10));
            cmd.Parameters.Add(new SqlParameter("@mp_folio",SqlDbType.VarChar,1));
            cmd.Parameters.Add(new SqlParameter("@mp_seriallist",SqlDbType.VarChar,8000));
            cmd.Parameters.Add(new SqlParameter("@mp_auperson",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_aureason",SqlDbType.NVarChar,100));
			cmd.Parameters.Add(new SqlParameter("@mp_selectdebit",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_selectdeposit",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_selectpayment",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.NVarChar,60));
            cmd.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
            cmd.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));

            cmd.Parameters["@mp_acct"].Value=strAcct;
            cmd.Parameters["@mp_register"].Value=strRegister;
            cmd.Parameters["@mp_accttype"].Value=strAcctType;
            cmd.Parameters["@mp_room"].Value=strRoom;
            cmd.Parameters["@mp_folio"].Value=strFolio;
            cmd.Parameters["@mp_seriallist"].Value=strSerialList;
            cmd.Parameters["@mp_auperson"].Value=strAuPerson;
            cmd.Parameters["@mp_aureason"].Value=strAuReason;
            cmd.Parameters["@mp_selectdebit"].Value=strSelectDebit;
            cmd.Parameters["@mp_selectdeposit"].Value=strSelectDeposit;
            cmd.Parameters["@mp_selectpayment"].Value=strSelectPayment;
            cmd.Parameters["@mp_module"].Value=strModule;
            cmd.Parameters["@mp_clerk"].Value=strClerk;
            cmd.Parameters["@mp_success"].Direction=ParameterDirection.Output;

            int istrSuccess=0;
            cmd.Connection.Open();
            try
            {
                cmd.ExecuteNonQuery();
                
                istrSuccess=Convert.ToInt32(cmd.Parameters["@mp_success"].Value.ToString());

            }
            catch(Exception e)
            {
                // As in the other methods, any failure from ExecuteNonQuery or the success
                // conversion is rethrown as an ApplicationException. Callers can therefore
                // tell a database error from a procedure that reported 0 through
                // @mp_success.
                throw new ApplicationException(e.ToString());
            }
            finally
            {
                cmd.Connection.Close();
            }
            return istrSuccess;
        
        }

        public int RightMenuCancelTxToReceiptDA(string strAcct,string strRegister,string strAcctType,string strRoom,string strFolio,
            string strTxTrReceipt,string strTxFrAcct,string strTxFrAcctType,string strTxFrFolio,
            string strAuPerson,string strAuReason,
            string strSelectDebit,string strSelectDeposit,string strSelectPayment,
            string strModule,string strClerk)
        {
            SqlCommand cmd=new SqlCommand();
            cmd.Connection=con;

            cmd.CommandText = "hy2005_cashier_p_cancletxfrreceipt";
            cmd.CommandType=CommandType.StoredProcedure;

            cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
            cmd.Parameters.Add(new SqlParameter("@mp_room",SqlDbType.VarChar,10));
            cmd.Parameters.Add(new SqlParameter("@mp_folio",SqlDbType.VarChar,1));

            // The receipt argument is strTxTrReceipt, yet it is bound to @mp_txfrreceipt. Argument
            // position, not name, decides what reaches each parameter.
            cmd.Parameters.Add(new SqlParameter("@mp_txfrreceipt",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_txfracct",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_txfraccttype",SqlDbType.TinyInt));
            cmd.Parameters.Add(new SqlParameter("@mp_txfrfolio",SqlDbType.VarChar,1));
            
            cmd.Parameters.Add(new SqlParameter("@mp_Auperson",SqlDbType.VarChar,30));
            // AuReason here allows 200 characters, twice the size the scribe and write-off methods
            // send.
            cmd.Parameters.Add(new SqlParameter("@mp_AuReason",SqlDbType.NVarChar,200));

            cmd.Parameters.Add(new SqlParameter("@mp_selectdebit",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_selectdeposit",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_selectpayment",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.NVarChar,60));
            cmd.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
            cmd.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));

            cmd.Parameters["@mp_acct"].Value=strAcct;
            cmd.Parameters["@mp_register"].Value=strRegister;
            cmd.Parameters["@mp_accttype"].Value=strAcctType;
            cmd.Parameters["@mp_room"].Value=strRoom;
            cmd.Parameters["@mp_folio"].Value=strFolio;

            cmd.Parameters["@mp_txfrreceipt"].Value=strTxTrReceipt;
            cmd.Parameters["@mp_txfracct"].Value=strTxFrAcct;
            cmd.Parameters["@mp_txfraccttype"].Value=strTxFrAcctType;
            cmd.Parameters["@mp_txfrfolio"].Value=strTxFrFolio;

            cmd.Parameters["@mp_Auperson"].Value=strAuPerson;
            cmd.Parameters["@mp_AuReason"].Value=strAuReason;

            cmd.Parameters["@mp_selectdebit"].Value=strSelectDebit;
            cmd.Parameters["@mp_selectdeposit"].Value=strSelectDeposit;
            cmd.Parameters["@mp_selectpayment"].Value=strSelectPayment;
            cmd.Parameters["@mp_module"].Value=strModule;
            cmd.Parameters["@mp_clerk"].Value=strClerk;

            // All input values and this direction only need to be set before ExecuteNonQuery.
            // Their order among themselves does not matter.
            cmd.Parameters["@mp_success"].Direction=ParameterDirection.Output;
            
            int istrSuccess=0;
            cmd.Connection.Open();
            try
            {
                cmd.ExecuteNonQuery();                
                istrSuccess=Convert.ToInt32(cmd.Parameters["@mp_success"].Value.ToString());
            }
            catch(Exception e)
            {
                throw new ApplicationException(e.ToString());
            }
            finally
            {
                cmd.Connection.Close();
            }
            return istrSuccess;
        }

        public int QianDanSavePostCtrlDetailDA(string strAcct,string strRegister,string strAcctType,string strTransCodeList,string strTotalComm,string strClerk,string strModule)
        {
            SqlCommand cmd=new SqlCommand();
            cmd.Connection=con;
            cmd.CommandText = "hy2005_cashier_p_postctrl_detail_save";
            cmd.CommandType=CommandType.StoredProcedure;
            

            cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
            cmd.Parameters.Add(new SqlParameter("@mp_transcodelist",SqlDbType.VarChar,2000));
            // The total is bound as VarChar 30, so it is sent exactly as the caller's text. Any
            // numeric parsing is left to the procedure.
            cmd.Parameters.Add(new SqlParameter("@mp_totalcomm",SqlDbType.VarChar,30));
            cmd.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
            cmd.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.VarChar,60));
            cmd.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));


            cmd.Parameters["@mp_acct"].Value=strAcct;
            cmd.Parameters["@mp_register"].Value=strRegister;
            cmd.Parameters["@mp_accttype"].Value=strAcctType;
            cmd.Parameters["@mp_transcodelist"].Value=strTransCodeList;
            cmd.Parameters["@mp_totalcomm"].Value=strTotalComm;
            cmd.Parameters["@mp_clerk"].Value=strClerk;
            cmd.Parameters["@mp_module"].Value=strModule;
            cmd.Parameters["@mp_success"].Direction=ParameterDirection.Output;


            int intSuccess=0;
            cmd.Connection.Open();

            try
            {
                cmd.ExecuteNonQuery();
                // The read follows execution as in the other methods. A TinyInt 0 comes back as 0,
                // not as an error, so failures reported through the output are distinct from
                // thrown exceptions.
                intSuccess=Convert.ToInt32(cmd.Parameters["@mp_success"].Value.ToString());
            }
            catch(Exception e)
            {
          
                throw new ApplicationException(e.ToString());
            }
            finally
            {
                cmd.Connection.Close();
            }

            return intSuccess;
             
        }

        public int QianDanDeletePostCtrlDetailDA(string strAcct,string strRegister,string strAcctType,string strClerk,string strModule)
         {
            SqlCommand cmd=new SqlCommand();
            cmd.Connection=con;
            cmd.CommandText = "hy2005_cashier_p_postctrl_detail_delete";
            cmd.CommandType=CommandType.StoredProcedure;
            

            cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
            cmd.Parameters.Add(new SqlParameter("@mp_clerk",SqlDbType.VarChar,5));
            cmd.Parameters.Add(new SqlParameter("@mp_module",SqlDbType.VarChar,60));
            cmd.Parameters.Add(new SqlParameter("@mp_success",SqlDbType.TinyInt));


            cmd.Parameters["@mp_acct"].Value=strAcct;
            cmd.Parameters["@mp_register"].Value=strRegister;
            cmd.Parameters["@mp_accttype"].Value=strAcctType;
            cmd.Parameters["@mp_clerk"].Value=strClerk;
            cmd.Parameters["@mp_module"].Value=strModule;
            cmd.Parameters["@mp_success"].Direction=ParameterDirection.Output;


            int intSuccess=0;
            cmd.Connection.Open();

            try
            {
                cmd.ExecuteNonQuery();
                intSuccess=Convert.ToInt32(cmd.Parameters["@mp_success"].Value.ToString());
            }
            catch(Exception e)
            {
          
                throw new ApplicationException(e.ToString());
            }
            finally
            {
                cmd.Connection.Close();
            }

            return intSuccess;
        }

        /// <summary>
        /// Fills a DataSet from hy2005_cashier_p_postctrl_getComm. The argument order is acct, acct
        /// type, register, not the acct, register, acct type order of the write methods. If a
        /// register of 300 is swapped into the account type position, it lands in the TinyInt
        /// parameter and fails, because TinyInt stops at 255.
        /// </summary>
        public DataSet GetQianDanDetailQuerryDA(string strAcct,string strAcctType,string strRegister)
        {
             SqlCommand cmd=new SqlCommand();
            cmd.Connection=con;
            cmd.CommandText = "hy2005_cashier_p_postctrl_getComm";
            cmd.CommandType=CommandType.StoredProcedure;
            

            cmd.Parameters.Add(new SqlParameter("@mp_acct",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@mp_accttype",SqlDbType.TinyInt));
            cmd.Parameters.Add(new SqlParameter("@mp_register",SqlDbType.Int));
           

            cmd.Parameters["@mp_acct"].Value=strAcct;
            cmd.Parameters["@mp_accttype"].Value=strAcctType;
            cmd.Parameters["@mp_register"].Value=strRegister;
          

            
            DataSet ds=new DataSet();
            // This reuses the shared adapter as GetFolioItemForGstDA does, so SelectCommand is
            // replaced and Fill opens and closes con.
            commandAdp.SelectCommand=cmd;

            try
            {
                commandAdp.Fill(ds);

            }
            catch(Exception e)
            {
                throw new ApplicationException(e.ToString());
            }
            

            return ds;
        }

        /// <summary>
        /// Fills a DataSet from hy2005_cashier_p_postctrl_getshare for one control serial bound as
        /// Int. A blank or non-numeric strSerial fails inside Fill and is rethrown as
        /// ApplicationException.
        /// </summary>
        public DataSet GetQianDanDetailListDA(string strSerial)
        {
            SqlCommand cmd=new SqlCommand();
            cmd.Connection=con;
            cmd.CommandText = "hy2005_cashier_p_postctrl_getshare";
            cmd.CommandType=CommandType.StoredProcedure;
            

            cmd.Parameters.Add(new SqlParameter("@mp_ctrlSerial",SqlDbType.Int));
         
            cmd.Parameters["@mp_ctrlSerial"].Value=strSerial;
           

            DataSet ds=new DataSet();
            commandAdp.SelectCommand=cmd;

            try
            {
                commandAdp.Fill(ds);

            }
            catch(Exception e)
            {
                throw new ApplicationException(e.ToString());
            }
            return ds;
        }

        public DataSet GetFolioCodeByAcctNoneSelfDA(string strAcct,string strAcctType,string strFolio)
        {
            SqlCommand cmd=new SqlCommand();
            cmd.Connection=con;
            cmd.CommandText = "hy2005_Cashier_P_GetFolioCodeByAcctNoneSelf";
            cmd.CommandType=CommandType.StoredProcedure;


            cmd.Parameters.Add(new SqlParameter("@strAcct",SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@strType",SqlDbType.VarChar,3));
            cmd.Parameters.Add(new SqlParameter("@strFolio",SqlDbType.VarChar,3));

            cmd.Parameters["@strAcct"].Value=strAcct;
            cmd.Parameters["@strType"].Value=strAcctType;
            cmd.Parameters["@strFolio"].Value=strFolio;


            DataSet ds=new DataSet();
            commandAdp.SelectCommand=cmd;

            try
            {
                commandAdp.Fill(ds);
            }
            catch (Exception e)
            {
                throw new ApplicationException(e.ToString());
            }

            return ds;

        }


        
    }
}
