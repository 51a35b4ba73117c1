/*
 * Wraps the cashier stored procedures of a SQL Server database: each method builds a SqlCommand on
 * the class's shared connection con, binds its string arguments as parameters, runs the procedure
 * and hands back the output values as an int[] or string[], or the result sets as a DataSet. The
 * non-query methods open con themselves and close it in a finally block, so con must be closed
 * when a call starts, and two calls cannot run on the same instance at once. Any error raised
 * while executing is rethrown as an ApplicationException whose message is the full text of the
 * original exception. The two transfer-to-front methods run one procedure per array row inside a
 * single transaction and stop at the first row whose success flag is not 1. The DataSet methods
 * reuse the shared adapter commandAdp by replacing its SelectCommand before each Fill.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace DA
{
	/// <summary>
	/// 公用提供的数据接口
	/// </summary>
	public partial class Cashier2006DA : IDisposable
	{
		/// <summary>
		/// 设置命令的输入参数，空值按空字符串传递
		/// </summary>
		/// <param name="oCommand"></param>
		/// <param name="strName"></param>
		/// <param name="strValue"></param>
		private static void SetInputParameter(SqlCommand oCommand, string strName, string strValue)
		{
			// The Contains check lets one command be reused across loop iterations: the first call
			// adds the parameter, and later calls with the same name only overwrite its value
			// instead of adding a second parameter with the same name.
			if (!oCommand.Parameters.Contains(strName))
			{
				// Every value goes over as NVarChar text, whatever type the procedure declares;
				// the server converts it, so text that does not fit the target type fails only at
				// execution.
				oCommand.Parameters.Add(new SqlParameter(strName, SqlDbType.NVarChar));
			}
			// A null argument is sent as an empty string, so the parameter always carries a value
			// instead of reaching the procedure unsupplied.
			oCommand.Parameters[strName].Value = strValue == null ? string.Empty : strValue;
		}

		/// <summary>
		/// 冲帐操作
		/// </summary>
		/// <param name="strAcct"></param>
		/// <param name="strRegister"></param>
		/// <param name="strAcctType"></param>
		/// <param name="strRoom"></param>
		/// <param name="strFolio"></param>
		/// <param name="strTransCodeList"></param>
		/// <param name="strAmountList"></param>
		/// <param name="strReferList"></param>
		/// <param name="strRemarksList"></param>
		/// <param name="strSerialList"></param>
		/// <param name="strSelectDebit"></param>
		/// <param name="strSelectDeposit"></param>
		/// <param name="strSelectPayment"></param>
		/// <param name="strClerk"></param>
		/// <param name="strUserID"></param>
		/// <param name="strCompleteDate"></param>
        /// <param name="strAddRmFee">修改房费类型</param>
		/// <returns>int[] 0-是否成功，1-返回小票号</returns>
        public int[] inCashierPreSettleDA(
            string strAcct, string strRegister, string strAcctType, string strRoom, string strFolio,
            string strTransCodeList, string strAmountList, string strReferList, string strRemarksList, string strSerialList,
            string strSelectDebit, string strSelectDeposit, string strSelectPayment,
            string strClerk, string strUserID, string strCompleteDate, string strAddRmFee)
        {

            // Pre-settles the selected items and returns {success flag, receipt number}, both
            // converted to int.
            SqlCommand oCommand = new SqlCommand();
            oCommand.Connection = con;
            // The exec text passes arguments by position, so the order of placeholders here must
            // match the procedure's parameter order; the parameter names only link each
            // placeholder to its value in the collection.
            string strSQL = "exec hy2005_cashier_p_YuJie_preSettle @p_acct,@p_register,@p_accttype," +
                "@p_room,@p_folio,@p_transcodelist,@p_amountlist,@p_referlist,@p_remarkslist," +
                "@p_seriallist,@p_selectdebit,@p_selectdeposit,@p_selectpayment,@p_clerk," +
                "@p_userid,@p_completedate,@p_addrmfee,@mp_success output,@mp_receiptno output";

            oCommand.CommandText = strSQL;

            // Each argument is bound through SetInputParameter, so nulls become empty strings and
            // the procedure converts the text to its own types.
            SetInputParameter(oCommand, "@p_acct", strAcct);
            SetInputParameter(oCommand, "@p_register", strRegister);
            SetInputParameter(oCommand, "@p_accttype", strAcctType);
            SetInputParameter(oCommand, "@p_room", strRoom);
            SetInputParameter(oCommand, "@p_folio", strFolio);
            SetInputParameter(oCommand, "@p_transcodelist", strTransCodeList);
            SetInputParameter(oCommand, "@p_amountlist", strAmountList);
            SetInputParameter(oCommand, "@p_referlist", strReferList);
            SetInputParameter(oCommand, "@p_remarkslist", strRemarksList);
            SetInputParameter(oCommand, "@p_seriallist", strSerialList);
            SetInputParameter(oCommand, "@p_selectdebit", strSelectDebit);
            SetInputParameter(oCommand, "@p_selectdeposit", strSelectDeposit);
            SetInputParameter(oCommand, "@p_selectpayment", strSelectPayment);
            SetInputParameter(oCommand, "@p_clerk", strClerk);
            SetInputParameter(oCommand, "@p_userid", strUserID);
            SetInputParameter(oCommand, "@p_completedate", strCompleteDate);
            SetInputParameter(oCommand, "@p_addrmfee", strAddRmFee);

            // An output value is returned only when the placeholder is marked output in the exec
            // text and the parameter's Direction is Output; both are needed.
            oCommand.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt));
            oCommand.Parameters["@mp_success"].Direction = ParameterDirection.Output;

            oCommand.Parameters.Add(new SqlParameter("@mp_receiptno", SqlDbType.Int));
            oCommand.Parameters["@mp_receiptno"].Direction = ParameterDirection.Output;

            // Open is outside the try, so a failure to open propagates as the original exception,
            // unwrapped, and the finally block is not reached.
            oCommand.Connection.Open();
            try
            {
                oCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // Callers only see ApplicationException; the original type, message and stack
                // trace survive only as text in the new message.
                throw new ApplicationException(e.ToString());
            }
            finally
            {
                // Closing in finally releases the connection whether the call succeeded or threw,
                // so the next method can open it again.
                oCommand.Connection.Close();
            }
            // Output values stay on the parameter objects after the connection is closed, so they
            // can be read here. For success 1 and receipt 1052 the result is {1, 1052}. A DBNull
            // output turns into an empty string, which Convert.ToInt32 rejects with a
            // FormatException; this happens outside the try, so that exception is not wrapped.
            int[] iMsg = { Convert.ToInt32(oCommand.Parameters["@mp_success"].Value.ToString()), Convert.ToInt32(oCommand.Parameters["@mp_receiptno"].Value.ToString()) };
            return iMsg;

        }

        /// <summary>
        /// Runs the settle procedure with the same command life cycle as the pre-settle call and
        /// returns {success flag, receipt number} as ints.
        /// </summary>
        public int[] inCashierSettleDA(
            string strAcct, string strRegister, string strAcctType, string strRoom, string strFolio,
            string strTransCodeList, string strAmountList, string strReferList, string strRemarksList,
            string strType, string strSerialList,
            string strSelectDebit, string strSelectDeposit, string strSelectPayment,
            string strPresettlermfee, string strpresettlermfee, string strPresettleCheckout,
            string strClerk, string strUserID)
        {

            SqlCommand oCommand = new SqlCommand();
            oCommand.Connection = con;
            // Unlike pre-settle, this text carries @p_type after the remarks list and two
            // pre-settle room-fee values plus a checkout value, and has no completion-date or
            // room-fee-type argument.
            string strSQL = "exec hy2005_cashier_p_settle @p_acct,@p_register,@p_accttype," +
                "@p_room,@p_folio,@p_transcodelist,@p_amountlist,@p_referlist,@p_remarkslist," +
                "@p_type,@p_seriallist,@p_selectdebit,@p_selectdeposit,@p_selectpayment," +
                "@p_presettlermfee,@p_presettlermfee2,@p_presettlecheckout,@p_clerk," +
                "@p_userid,@mp_success output,@mp_receiptno output";

            oCommand.CommandText = strSQL;

            SetInputParameter(oCommand, "@p_acct", strAcct);
            SetInputParameter(oCommand, "@p_register", strRegister);
            SetInputParameter(oCommand, "@p_accttype", strAcctType);
            SetInputParameter(oCommand, "@p_room", strRoom);
            SetInputParameter(oCommand, "@p_folio", strFolio);
            SetInputParameter(oCommand, "@p_transcodelist", strTransCodeList);
            SetInputParameter(oCommand, "@p_amountlist", strAmountList);
            SetInputParameter(oCommand, "@p_referlist", strReferList);
            SetInputParameter(oCommand, "@p_remarkslist", strRemarksList);
            // strType fills the slot between the remarks list and the serial list; its position in
            // the exec text decides which procedure argument receives it.
            SetInputParameter(oCommand, "@p_type", strType);
            SetInputParameter(oCommand, "@p_seriallist", strSerialList);
            SetInputParameter(oCommand, "@p_selectdebit", strSelectDebit);
            SetInputParameter(oCommand, "@p_selectdeposit", strSelectDeposit);
            SetInputParameter(oCommand, "@p_selectpayment", strSelectPayment);
            // strPresettlermfee goes to @p_presettlermfee and strpresettlermfee goes to
            // @p_presettlermfee2; the two argument names differ only in the case of one letter, so
            // swapping them in a call compiles without complaint.
            SetInputParameter(oCommand, "@p_presettlermfee", strPresettlermfee);
            SetInputParameter(oCommand, "@p_presettlermfee2", strpresettlermfee);
            SetInputParameter(oCommand, "@p_presettlecheckout", strPresettleCheckout);
            SetInputParameter(oCommand, "@p_clerk", strClerk);
            SetInputParameter(oCommand, "@p_userid", strUserID);

            // Output parameters are added after the inputs; their position in the collection does
            // not matter because the exec text names them.
            oCommand.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt));
            oCommand.Parameters["@mp_success"].Direction = ParameterDirection.Output;

            oCommand.Parameters.Add(new SqlParameter("@mp_receiptno", SqlDbType.Int));
            oCommand.Parameters["@mp_receiptno"].Direction = ParameterDirection.Output;
           
            oCommand.Connection.Open();
            try
			{
                oCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new ApplicationException(e.ToString());
            }
            finally
            {
                oCommand.Connection.Close();
            }
            // The same int conversion as pre-settle applies: a success of 1 with receipt 2207
            // gives {1, 2207}.
            int[] iMsg = { Convert.ToInt32(oCommand.Parameters["@mp_success"].Value.ToString()), Convert.ToInt32(oCommand.Parameters["@mp_receiptno"].Value.ToString()) };
            return iMsg;

		}

        /// <summary>
        /// 销帐
        /// </summary>
        /// <param name="strAcct"></param>
        /// <param name="strRegister"></param>
        /// <param name="strAcctType"></param>
        /// <param name="strRoom"></param>
        /// <param name="strDate"></param>
        /// <param name="strRefer"></param>
        /// <param name="strTransCode"></param>
        /// <param name="strSubTransCode"></param>
        /// <param name="strAmount"></param>
        /// <param name="strTotalComm"></param>
        /// <param name="strFolio"></param>
        /// <param name="strReMarks"></param>
        /// <param name="strIgnore"></param>
        /// <param name="strClerk"></param>
        /// <param name="strModule"></param>
        /// <returns></returns>
        public string[] inCashierPostTransDA(
            string strAcct, string strRegister, string strAcctType, string strRoom,
            string strDate, string strRefer,
            string strTransCode, string strSubTransCode, string strAmount, string strTotalComm, string strFolio, string strReMarks,
            string strIgnore, string strClerk,
            string strModule)
        {

            // Posts a single transaction and returns text values rather than ints.
            SqlCommand oCommand = new SqlCommand();
            oCommand.Connection = con;
            // Besides the named placeholders, the exec text passes the literal values 0,1,0,-1,0,0
            // and two empty strings in fixed positions on every call; when editing, each literal
            // must stay at its position because arguments are matched by order.
            string strSQL = "exec hy2005_cashier_p_posttrans @p_acct,@p_register,@p_accttype," +
                "@p_room,@p_date,@p_refer,@p_transcode,@p_subtranscode," +
                "@p_amount,@p_totalcomm,@p_folio,@p_remarks," +
                "@p_ignore,@p_clerk,@p_module,@mp_success output,@mp_transerial output,0,1,0,-1,0,0,@mp_realacct output,@mp_realregister output,@mp_realaccttype output,'','',@mp_transfercomm output";

            oCommand.CommandText = strSQL;

            SetInputParameter(oCommand, "@p_acct", strAcct);
            SetInputParameter(oCommand, "@p_register", strRegister);
            SetInputParameter(oCommand, "@p_accttype", strAcctType);
            SetInputParameter(oCommand, "@p_room", strRoom);
            SetInputParameter(oCommand, "@p_date", strDate);
            SetInputParameter(oCommand, "@p_refer", strRefer);
            SetInputParameter(oCommand, "@p_transcode", strTransCode);
            SetInputParameter(oCommand, "@p_subtranscode", strSubTransCode);
            SetInputParameter(oCommand, "@p_amount", strAmount);
            SetInputParameter(oCommand, "@p_totalcomm", strTotalComm);
            SetInputParameter(oCommand, "@p_folio", strFolio);
            SetInputParameter(oCommand, "@p_remarks", strReMarks);
            SetInputParameter(oCommand, "@p_ignore", strIgnore);
            SetInputParameter(oCommand, "@p_clerk", strClerk);
            SetInputParameter(oCommand, "@p_module", strModule);

            // Each placeholder marked output in the exec text needs a matching Output parameter
            // here, or the command fails with an undeclared variable.
            oCommand.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt));
            oCommand.Parameters["@mp_success"].Direction = ParameterDirection.Output;

            oCommand.Parameters.Add(new SqlParameter("@mp_transerial", SqlDbType.Int));
            oCommand.Parameters["@mp_transerial"].Direction = ParameterDirection.Output;

            // These three outputs have fixed SQL types, Int and TinyInt, unlike the inputs, which
            // are all sent as NVarChar text.
            oCommand.Parameters.Add(new SqlParameter("@mp_realacct", SqlDbType.Int));
            oCommand.Parameters["@mp_realacct"].Direction = ParameterDirection.Output;

            oCommand.Parameters.Add(new SqlParameter("@mp_realregister", SqlDbType.Int));
            oCommand.Parameters["@mp_realregister"].Direction = ParameterDirection.Output;

            oCommand.Parameters.Add(new SqlParameter("@mp_realaccttype", SqlDbType.TinyInt));
            oCommand.Parameters["@mp_realaccttype"].Direction = ParameterDirection.Output;

            // The size of 200 limits how many characters of @mp_transfercomm come back.
            oCommand.Parameters.Add(new SqlParameter("@mp_transfercomm", SqlDbType.VarChar, 200));
            oCommand.Parameters["@mp_transfercomm"].Direction = ParameterDirection.Output;

            oCommand.Connection.Open();
            try
            {
                oCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new ApplicationException(e.ToString());
            }
            finally
            {
                oCommand.Connection.Close();
            }
            // The result is {success flag, @mp_transfercomm} as strings, so a DBNull output simply
            // becomes an empty string instead of raising a conversion error.
            string[] iMsg = {
                                oCommand.Parameters["@mp_success"].Value.ToString(),
                                oCommand.Parameters["@mp_transfercomm"].Value.ToString()
                            };
            return iMsg;

		}

		
		/// <summary>
		/// 转账，无主单转有主单
		/// </summary>
		/// <param name="strAcct"></param>
		/// <param name="strRegister"></param>
		/// <param name="strAcctType"></param>
		/// <param name="strRoom"></param>
		/// <param name="strFolio"></param>
		/// <param name="strTxType"></param>
		/// <param name="strAutoTranfer"></param>
		/// <param name="strTxToAcct"></param>
		/// <param name="strTxToRegister"></param>
		/// <param name="strTxToType"></param>
		/// <param name="strTxToFolio"></param>
		/// <param name="strReMarks"></param>
		/// <param name="strType"></param>
		/// <param name="strSerialList"></param>
		/// <param name="strSelectDebit"></param>
		/// <param name="strSelectDeposit"></param>
		/// <param name="strSelectPayment"></param>
		/// <param name="strClerk"></param>
		/// <param name="strUserID"></param>
		/// <param name="strModule"></param>
		/// <returns></returns>
        public int[] inCashierTransferToFrontDA(
            string[] strAcct, string[] strRegister, string[] strAcctType, string[] strRoom, string[] strFolio,
            string strTxType, string strAutoTranfer,
             string strTxToAcct, string strTxToRegister, string strTxToType, string strTxToFolio, string strReMarks, string strType,
             string[] strSerialList,
             string[] strSelectDebit, string[] strSelectDeposit, string[] strSelectPayment,
             string strClerk, string strUserID, string strModule)
        {

            // Get a SqlTransaction and assign it to the Command
            SqlCommand oCommand = new SqlCommand();
            // The connection is opened before the transaction so that every row below runs in the
            // same transaction on the same connection.
            oCommand.Connection = con;
            oCommand.Connection.Open();
            SqlTransaction trans;
            // BeginTransaction is outside the try, so if it fails, the exception is not wrapped
            // and the connection stays open.
            trans = oCommand.Connection.BeginTransaction();
            // A command on a connection with an open transaction must have that transaction
            // assigned, or ExecuteNonQuery throws.
            oCommand.Transaction = trans;
            // If no row is processed (for example, every
            // register entry is null or the array is empty), {0, 0} is returned and read as not
            // successful.
            int[] iMsg = new int[2];

            try
            {
                // strRegister sets the row count; each other per-row array (accounts, account
                // types, rooms, folios, serial lists and the three select lists) must have at
                // least as many elements, or indexing throws and the transaction is rolled back.
                for (int i = 0; i < strRegister.Length; i++)
                {
                    // A null register entry skips its row entirely, so sparse arrays can be passed
                    // in.
                    if (strRegister[i] != null)
                    {
                        string strSQL = "exec hy2005_cashier_p_tranfertofront @p_acct,@p_register,@p_accttype," +
                            "@p_room,@p_folio," +
                            "@p_txtype,@p_autotranfer,@p_txtoacct,@p_txtoregister,@p_txtotype,@p_txtofolio," +
                            "@p_remarks,@p_type,@p_seriallist,@p_selectdebit,@p_selectdeposit," +
                            "@p_selectpayment,@p_clerk,@p_userid," +
                            "@p_module,@mp_success output,@mp_receiptno output";

                        // The command text is the same on every pass; only the parameter values
                        // change between rows.
                        oCommand.CommandText = strSQL;

                        // if Output Parameter Exist raise a error(don't know why?)
                        if (!oCommand.Parameters.Contains("@mp_success"))
                        {
                            oCommand.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt));
                            oCommand.Parameters["@mp_success"].Direction = ParameterDirection.Output;
                            oCommand.Parameters.Add(new SqlParameter("@mp_receiptno", SqlDbType.Int));
                            oCommand.Parameters["@mp_receiptno"].Direction = ParameterDirection.Output;
                        }

                        // Per-row values come from index i, while the target account, type,
                        // remarks, clerk, user and module values are the same for every row.
                        SetInputParameter(oCommand, "@p_acct", strAcct[i]);
                        SetInputParameter(oCommand, "@p_register", strRegister[i]);
                        SetInputParameter(oCommand, "@p_accttype", strAcctType[i]);
                        SetInputParameter(oCommand, "@p_room", strRoom[i]);
                        SetInputParameter(oCommand, "@p_folio", strFolio[i]);
                        SetInputParameter(oCommand, "@p_txtype", strTxType);
                        SetInputParameter(oCommand, "@p_autotranfer", strAutoTranfer);
                        SetInputParameter(oCommand, "@p_txtoacct", strTxToAcct);
                        SetInputParameter(oCommand, "@p_txtoregister", strTxToRegister);
                        SetInputParameter(oCommand, "@p_txtotype", strTxToType);
                        SetInputParameter(oCommand, "@p_txtofolio", strTxToFolio);
                        SetInputParameter(oCommand, "@p_remarks", strReMarks);
                        SetInputParameter(oCommand, "@p_type", strType);
                        SetInputParameter(oCommand, "@p_seriallist", strSerialList[i]);
                        SetInputParameter(oCommand, "@p_selectdebit", strSelectDebit[i]);
                        SetInputParameter(oCommand, "@p_selectdeposit", strSelectDeposit[i]);
                        SetInputParameter(oCommand, "@p_selectpayment", strSelectPayment[i]);
                        SetInputParameter(oCommand, "@p_clerk", strClerk);
                        SetInputParameter(oCommand, "@p_userid", strUserID);
                        SetInputParameter(oCommand, "@p_module", strModule);

                        // Each row's execution runs inside the transaction, so nothing is final
                        // until the Commit below.
                        oCommand.ExecuteNonQuery();
                        // iMsg is overwritten on each processed row, so after the loop it holds
                        // the values from the last row that ran.
                        iMsg[0] = Convert.ToInt32(oCommand.Parameters["@mp_success"].Value.ToString());
                        iMsg[1] = Convert.ToInt32(oCommand.Parameters["@mp_receiptno"].Value.ToString());
                        // The first row whose success flag is not 1 ends the loop. For three rows
                        // where the second returns 0, the result is {0, receipt of row 2} and the
                        // third row is never run.
                        if (iMsg[0] != 1)
                        {
                            break;
                        }
                    }
                }
                // Commit also follows a break, so the effects of the rows before the stopping row
                // are kept, together with whatever the stopping row's own call did.
                trans.Commit();
            }
            catch (Exception e)
            {
                // Any exception in the loop, including conversion of the output values, rolls back
                // every row of this call.
                try
                {
                    trans.Rollback();
                }
                catch (SqlException e2)
                {
                    // If the rollback itself fails with a SqlException, that error is the one
                    // thrown, and the original exception is discarded.
                    throw new ApplicationException(e2.ToString());
                }
                throw new ApplicationException(e.ToString());
            }
            finally
            {
                // Closing in finally runs after either the commit or the rollback has been
                // attempted.
                oCommand.Connection.Close();
            }
            // With no row processed, the zero-initialized array {0, 0} is returned.
            return iMsg;
        }       

        /// <summary>
        /// 转账，无主单转有主单，合帐专用接口
        /// </summary>
        /// <param name="strAcct"></param>
        /// <param name="strRegister"></param>
        /// <param name="strAcctType"></param>
        /// <param name="strRoom"></param>
        /// <param name="strFolio"></param>
        /// <param name="strTxType"></param>
        /// <param name="strAutoTranfer"></param>
        /// <param name="strTxToAcct"></param>
        /// <param name="strTxToRegister"></param>
        /// <param name="strTxToType"></param>
        /// <param name="strTxToFolio"></param>
        /// <param name="strReMarks"></param>
        /// <param name="strType"></param>
        /// <param name="strSerialList"></param>
        /// <param name="strSelectDebit"></param>
        /// <param name="strSelectDeposit"></param>
        /// <param name="strSelectPayment"></param>
        /// <param name="strClerk"></param>
        /// <param name="strUserID"></param>
        /// <param name="strModule"></param>
        /// <returns></returns>
        public string[] HeZhangTransferToFrontDA(
        string[] strAcct, string[] strRegister, string[] strAcctType, string[] strRoom, string[] strFolio,
        string strTxType, string strAutoTranfer,
        string strTxToAcct, string strTxToRegister, string strTxToType, string strTxToFolio, string strReMarks, string strType,
        string[] strSerialList,
        string[] strSelectDebit, string[] strSelectDeposit, string[] strSelectPayment,
        string strClerk, string strUserID, string strModule)
        {
            // Get a SqlTransaction and assign it to the Command
            SqlCommand oCommand = new SqlCommand();
            // Runs the same per-row transfer procedure in one transaction, but collects text lists
            // for the merge caller instead of returning only the last row's numbers.
            oCommand.Connection = con;
            oCommand.Connection.Open();
            SqlTransaction trans;
            trans = oCommand.Connection.BeginTransaction();
            oCommand.Transaction = trans;

            // These accumulators build comma-terminated lists of each processed row's receipt,
            // account, account type and register.
            string returnaccts = "";
            string returnacctTypes = "";
            string returnregisters = "";
            string returntranserialall = "";
            // returnsuccess starts as "0", so a call that processes no rows reports failure.
            string returnsuccess = "0";

            try
            {
                for (int i = 0; i < strRegister.Length; i++)
                {
                    // As in the single-transfer method, a null register entry skips its row, so it
                    // adds nothing to any of the lists.
                    if (strRegister[i] != null)
                    {
                        string strSQL = "exec hy2005_cashier_p_tranfertofront @p_acct,@p_register,@p_accttype," +
                            "@p_room,@p_folio," +
                            "@p_txtype,@p_autotranfer,@p_txtoacct,@p_txtoregister,@p_txtotype,@p_txtofolio," +
                            "@p_remarks,@p_type,@p_seriallist,@p_selectdebit,@p_selectdeposit," +
                            "@p_selectpayment,@p_clerk,@p_userid," +
                            "@p_module,@mp_success output,@mp_receiptno output";

                        // Reassigning the same text each pass keeps the command ready for the next
                        // row; the parameters are reused through SetInputParameter.
                        oCommand.CommandText = strSQL;

                        // if Output Parameter Exist raise a error(don't know why?)
                        if (!oCommand.Parameters.Contains("@mp_success"))
                        {
                            oCommand.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt));
                            oCommand.Parameters["@mp_success"].Direction = ParameterDirection.Output;
                            oCommand.Parameters.Add(new SqlParameter("@mp_receiptno", SqlDbType.Int));
                            oCommand.Parameters["@mp_receiptno"].Direction = ParameterDirection.Output;
                        }

                        SetInputParameter(oCommand, "@p_acct", strAcct[i]);
                        SetInputParameter(oCommand, "@p_register", strRegister[i]);
                        SetInputParameter(oCommand, "@p_accttype", strAcctType[i]);
                        SetInputParameter(oCommand, "@p_room", strRoom[i]);
                        SetInputParameter(oCommand, "@p_folio", strFolio[i]);
                        SetInputParameter(oCommand, "@p_txtype", strTxType);
                        SetInputParameter(oCommand, "@p_autotranfer", strAutoTranfer);
                        SetInputParameter(oCommand, "@p_txtoacct", strTxToAcct);
                        SetInputParameter(oCommand, "@p_txtoregister", strTxToRegister);
                        SetInputParameter(oCommand, "@p_txtotype", strTxToType);
                        SetInputParameter(oCommand, "@p_txtofolio", strTxToFolio);
                        SetInputParameter(oCommand, "@p_remarks", strReMarks);
                        SetInputParameter(oCommand, "@p_type", strType);
                        SetInputParameter(oCommand, "@p_seriallist", strSerialList[i]);
                        SetInputParameter(oCommand, "@p_selectdebit", strSelectDebit[i]);
                        SetInputParameter(oCommand, "@p_selectdeposit", strSelectDeposit[i]);
                        SetInputParameter(oCommand, "@p_selectpayment", strSelectPayment[i]);
                        SetInputParameter(oCommand, "@p_clerk", strClerk);
                        SetInputParameter(oCommand, "@p_userid", strUserID);
                        SetInputParameter(oCommand, "@p_module", strModule);
                        
                        oCommand.ExecuteNonQuery();
                        // The success flag is kept as text and compared with "1" below, so no int
                        // conversion can fail here.
                        returnsuccess = oCommand.Parameters["@mp_success"].Value.ToString();
                        // Each row adds its receipt number plus a trailing comma; a DBNull receipt
                        // adds only the comma.
                        returntranserialall = returntranserialall + oCommand.Parameters["@mp_receiptno"].Value.ToString() + ",";
                        
                        // The account, type and register lists are appended in the same step as
                        // the receipt, so all four lists stay aligned by position, including the
                        // row that stopped the loop.
                        returnaccts = returnaccts + strAcct[i] + ",";
                        returnacctTypes = returnacctTypes + strAcctType[i] + ",";
                        returnregisters = returnregisters + strRegister[i] + ",";

                        // A non-"1" flag stops further rows, but that row's values have already
                        // been added to the lists.
                        if (returnsuccess != "1")
                        {
                            break;
                        }
                    }
                }
                // The rows already run are committed even when the loop broke on a failing row.
                trans.Commit();
            }
            catch (Exception e)
            {
                try
                {
                    // Rollback undoes every row of this call; if it throws a SqlException, that
                    // error replaces the original one.
                    trans.Rollback();
                }
                catch (SqlException e2)
                {
                    throw new ApplicationException(e2.ToString());
                }
                throw new ApplicationException(e.ToString());
            }
            finally
            {
                oCommand.Connection.Close();
            }
            // All four lists grow together, so checking the receipt list is enough to know that
            // each list ends in a comma. For two rows with accounts 10 and 11 and receipts 501 and
            // 502, the lists "501,502," and "10,11," become "501,502" and "10,11".
            if (returntranserialall.Length >= 1)
            {
                returntranserialall = returntranserialall.Substring(0, returntranserialall.Length - 1);
                returnaccts = returnaccts.Substring(0, returnaccts.Length - 1);
                returnacctTypes = returnacctTypes.Substring(0, returnacctTypes.Length - 1);
                returnregisters = returnregisters.Substring(0, returnregisters.Length - 1);
            }
            // The order is fixed for callers: success flag, receipt list, account list, account
            // type list, register list; with no rows processed, the lists are empty strings.
            string[] returnValue ={ returnsuccess, returntranserialall, returnaccts, returnacctTypes, returnregisters };
            return returnValue;
        }
        
        /// <summary>
        /// 转入AR账
        /// </summary>
        /// <param name="strAcct"></param>
        /// <param name="strRegister"></param>
        /// <param name="strAcctType"></param>
        /// <param name="strRoom"></param>
        /// <param name="strFolio"></param>
        /// <param name="strAutoTranfer"></param>
        /// <param name="strTxToArAcct"></param>
        /// <param name="strReMarks"></param>
        /// <param name="strType"></param>
        /// <param name="strSerialList"></param>
        /// <param name="strSelectDebit"></param>
        /// <param name="strSelectDeposit"></param>
        /// <param name="strSelectPayment"></param>
        /// <param name="strClerk"></param>
        /// <param name="strUserID"></param>
        /// <param name="strModule"></param>
        /// <returns></returns>
        public int[] inCashierTransferToArDA(
            string strAcct, string strRegister, string strAcctType, string strRoom, string strFolio,
            string strAutoTranfer,
            string strTxToArAcct, string strReMarks, string strType, string strSerialList,
            string strSelectDebit, string strSelectDeposit, string strSelectPayment, string strClerk, string strUserID, string strModule)
        {

            // Transfers one account's selected items to an AR account and returns {success flag,
            // receipt number} as ints.
            SqlCommand oCommand = new SqlCommand();
            oCommand.Connection = con;
            // The exec text passes arguments by position, so the placeholder order must follow the
            // procedure's parameter list.
            string strSQL = "exec hy2005_cashier_p_tranfertoar @p_acct,@p_register,@p_accttype," +
                "@p_room,@p_folio,@p_autotranfer,@p_txtoaracct,@p_remarks,@p_type," +
                "@p_seriallist,@p_selectdebit,@p_selectdeposit,@p_selectpayment,@p_clerk,@p_userid," +
                "@p_module,@mp_success output,@mp_receiptno output";

            oCommand.CommandText = strSQL;

            // Every value is bound through SetInputParameter, so nulls arrive as empty strings.
            SetInputParameter(oCommand, "@p_acct", strAcct);
            SetInputParameter(oCommand, "@p_register", strRegister);
            SetInputParameter(oCommand, "@p_accttype", strAcctType);
            SetInputParameter(oCommand, "@p_room", strRoom);
            SetInputParameter(oCommand, "@p_folio", strFolio);
            SetInputParameter(oCommand, "@p_autotranfer", strAutoTranfer);
            SetInputParameter(oCommand, "@p_txtoaracct", strTxToArAcct);
            SetInputParameter(oCommand, "@p_remarks", strReMarks);
            SetInputParameter(oCommand, "@p_type", strType);
            SetInputParameter(oCommand, "@p_seriallist", strSerialList);
            SetInputParameter(oCommand, "@p_selectdebit", strSelectDebit);
            SetInputParameter(oCommand, "@p_selectdeposit", strSelectDeposit);
            SetInputParameter(oCommand, "@p_selectpayment", strSelectPayment);
            SetInputParameter(oCommand, "@p_clerk", strClerk);
            SetInputParameter(oCommand, "@p_userid", strUserID);
            SetInputParameter(oCommand, "@p_module", strModule);

            // The success and receipt outputs are declared with the same types as in the settle
            // calls, so the result is converted the same way.
            oCommand.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt));
            oCommand.Parameters["@mp_success"].Direction = ParameterDirection.Output;

            oCommand.Parameters.Add(new SqlParameter("@mp_receiptno", SqlDbType.Int));
            oCommand.Parameters["@mp_receiptno"].Direction = ParameterDirection.Output;

            oCommand.Connection.Open();
            try
            {
                // Without a transaction, the procedure's own work is final once this call returns.
                oCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new ApplicationException(e.ToString());
			}
			finally
			{
				oCommand.Connection.Close();
			}

            // For success 1 and receipt 3308 the result is {1, 3308}; a DBNull output would fail
            // in Convert.ToInt32 outside the try.
            int[] iMsg = { Convert.ToInt32(oCommand.Parameters["@mp_success"].Value.ToString()), Convert.ToInt32(oCommand.Parameters["@mp_receiptno"].Value.ToString()) };
            return iMsg;
        }

        /// <summary>
        /// Asks whether an amount may be posted and how much may be posted, returning {success
        /// flag, postable amount} as text.
        /// </summary>
        public string[] inCashierCanPostTransDA(
            string strAcct, string strRegister, string strAcctType, string strAmount, string strTransCode,
            string strClerk)
        {
            SqlCommand oCommand = new SqlCommand();
            oCommand.Connection = con;
            oCommand.CommandText = "hy2005_cashier_p_canposttrans";
            // With CommandType.StoredProcedure, parameters are matched by name, not by position,
            // so the order in which they are added does not matter here.
            oCommand.CommandType = CommandType.StoredProcedure;

            // These parameters carry their own SQL types instead of going through
            // SetInputParameter, so the string values are converted to Int or TinyInt when the
            // command runs.
            oCommand.Parameters.Add(new SqlParameter("@mp_acct", SqlDbType.Int));
            oCommand.Parameters.Add(new SqlParameter("@mp_register", SqlDbType.Int));
            oCommand.Parameters.Add(new SqlParameter("@mp_accttype", SqlDbType.TinyInt));
            // The amount goes in as VarChar text, 30 characters at most, not as a numeric type.
            oCommand.Parameters.Add(new SqlParameter("@mp_amount", SqlDbType.VarChar, 30));
            oCommand.Parameters.Add(new SqlParameter("@mp_transcode", SqlDbType.Int));
            oCommand.Parameters.Add(new SqlParameter("@mp_clerk", SqlDbType.VarChar, 5));

            // Values are assigned directly, with no null-to-empty replacement; a string that is
            // not a valid number for an Int or TinyInt parameter fails at execution and is wrapped
            // in ApplicationException.
            oCommand.Parameters["@mp_acct"].Value = strAcct;
            oCommand.Parameters["@mp_register"].Value = strRegister;
            oCommand.Parameters["@mp_accttype"].Value = strAcctType;
            oCommand.Parameters["@mp_amount"].Value = strAmount;
            oCommand.Parameters["@mp_transcode"].Value = strTransCode;
            oCommand.Parameters["@mp_clerk"].Value = strClerk;

            oCommand.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt));
            // The postable amount also comes back as VarChar text of up to 30 characters, so
            // callers parse it themselves.
            oCommand.Parameters.Add(new SqlParameter("@mp_canpostamount", SqlDbType.VarChar, 30));

            oCommand.Parameters["@mp_success"].Direction = ParameterDirection.Output;
            oCommand.Parameters["@mp_canpostamount"].Direction = ParameterDirection.Output;

            oCommand.Connection.Open();
            try
			{
                oCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new ApplicationException(e.ToString());
            }
            finally
            {
                oCommand.Connection.Close();
            }
            // Both outputs are returned with ToString, so a DBNull value becomes an empty string
            // instead of an exception.
            string msgsuccess = oCommand.Parameters["@mp_success"].Value.ToString();
            string msgcanpostamount = oCommand.Parameters["@mp_canpostamount"].Value.ToString();

            string[] iMsg = { msgsuccess, msgcanpostamount };
			return iMsg;
		}

		/// <summary>
		/// 得到酒店当前日期
		/// </summary>
		/// <returns></returns>
		public string GetHotelDateDA()
		{
			// Returns the hotel date as text, exactly as the procedure's scalar result is rendered
			// by ToString.
			string sReturn = string.Empty;

			SqlCommand command = new SqlCommand();

			command.Connection = con;

			command.CommandText = "hy2005_Cashier_P_GetHotelDate";

			command.CommandType = CommandType.StoredProcedure;

			command.Connection.Open();

			try
			{
				// ExecuteScalar returns the first column of the first row of the procedure's
				// result.
				sReturn =command.ExecuteScalar().ToString();
			}
			catch (Exception e)
			{
				throw new ApplicationException(e.ToString());
			}
			finally
			{
				command.Connection.Close();
			}

			if (sReturn == string.Empty)
				sReturn = "";
			return sReturn;
		}

		/// <summary>
		/// 单位账单打印，显示内容
		/// </summary>
		/// <param name="strType"></param>
		/// <param name="strAcct"></param>
		/// <param name="strRegister"></param>
		/// <param name="strRoom"></param>
		/// <returns></returns>
		public DataSet  InvoiceUnintDA(string strType,string strAcct,string strRegister,string strRoom)
		{
			// Fetches the unit bill for printing as a DataSet.
			SqlCommand oCommand = new SqlCommand();
			oCommand.Connection = con;
			oCommand.CommandText = "hy2005_Cashier_P_GetUnitBill";
			oCommand.CommandType = CommandType.StoredProcedure;

			// The type, account and register are Int parameters fed from strings, so non-numeric
			// text fails when the adapter runs the command; the room is capped at 6 characters.
			oCommand.Parameters.Add(new SqlParameter("@m_nType", SqlDbType.Int));
			oCommand.Parameters.Add(new SqlParameter("@m_nAcct", SqlDbType.Int));
			oCommand.Parameters.Add(new SqlParameter("@m_nRegister", SqlDbType.Int));
			oCommand.Parameters.Add(new SqlParameter("@m_strRoom", SqlDbType.VarChar,6));
			
			oCommand.Parameters["@m_nType"].Value = strType;
			oCommand.Parameters["@m_nAcct"].Value = strAcct;
			oCommand.Parameters["@m_nRegister"].Value = strRegister;
			oCommand.Parameters["@m_strRoom"].Value = strRoom;
			
			DataSet dd = new DataSet();
			// The shared adapter's SelectCommand is replaced on every call, so the adapter always
			// holds the most recent query.
			commandAdp.SelectCommand = oCommand;
			// No explicit Open or Close is done here; the connection state is left to the
			// adapter's Fill.
			try
			{
				// Fill adds one table to dd for each result set the procedure returns.
				commandAdp.Fill(dd);
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString());
			}
			return dd;
		}
				
		/// <summary>
		/// Loads the unit invoice item list for a set of transaction codes and registers between
		/// two dates, returning the procedure's result sets.
		/// </summary>
		public DataSet UnitInvoiceItemListDA(string strTransCodeList,string strRegisterList,string strBDate,string strEDate)
		{
			SqlCommand oCommand = new SqlCommand();
			oCommand.Connection = con;
			oCommand.CommandText = "hy2005_Cashier_P_GetUnitInvoiceList";
			oCommand.CommandType = CommandType.StoredProcedure;

			// The two lists are capped at 2000 characters and the dates at 10; SqlClient cuts
			// input values that are longer than these sizes.
			oCommand.Parameters.Add(new SqlParameter("@m_strTransCode", SqlDbType.VarChar, 2000));
			oCommand.Parameters.Add(new SqlParameter("@m_strRegisterList", SqlDbType.VarChar, 2000));
			oCommand.Parameters.Add(new SqlParameter("@m_strBDate", SqlDbType.VarChar, 10));
			oCommand.Parameters.Add(new SqlParameter("@m_strEDate", SqlDbType.VarChar, 10));

			oCommand.Parameters["@m_strTransCode"].Value = strTransCodeList;
			oCommand.Parameters["@m_strRegisterList"].Value = strRegisterList;
			oCommand.Parameters["@m_strBDate"].Value = strBDate;
			oCommand.Parameters["@m_strEDate"].Value = strEDate;

			// The SelectCommand is set before dd is created, but it is only used by Fill, so the
			// order of these two lines does not matter.
			commandAdp.SelectCommand = oCommand;
			DataSet dd = new DataSet();
			try
			{
				commandAdp.Fill(dd);
			}
			catch(Exception e)
			{
				throw new ApplicationException(e.ToString());
			}
			return dd;
		}

		/// <summary>
		/// 计算钟点房房费
		/// </summary>
		/// <param name="strRoom"></param>
		/// <param name="strMinutes"></param>
		/// <param name="strClerk"></param>
		/// <returns></returns>
		public string[] GetHourRoomFeeDA(string strRoom,string strMinutes,string strClerk)
		{
			// Calculates the hourly room fee for a room and a number of minutes.
			SqlCommand oCommand = new SqlCommand();
			oCommand.Connection = con;
			oCommand.CommandText = "hy2005_cashier_p_HourRmFee_calculate";
			oCommand.CommandType = CommandType.StoredProcedure;

			oCommand.Parameters.Add(new SqlParameter("@mp_room", SqlDbType.VarChar,10));
			// The minutes arrive as a string and are converted to Int at execution; non-numeric
			// text fails there and is wrapped.
			oCommand.Parameters.Add(new SqlParameter("@mp_totalminutes", SqlDbType.Int));
			oCommand.Parameters.Add(new SqlParameter("@mp_clerk", SqlDbType.VarChar,5));

			oCommand.Parameters["@mp_room"].Value = strRoom;
			oCommand.Parameters["@mp_totalminutes"].Value = strMinutes;
			oCommand.Parameters["@mp_clerk"].Value = strClerk;

			// The fee comes back as VarChar text of up to 50 characters, not as a number.
			oCommand.Parameters.Add(new SqlParameter("@mp_Rmfee", SqlDbType.VarChar,50));
			oCommand.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt));

			oCommand.Parameters["@mp_Rmfee"].Direction = ParameterDirection.Output;
			oCommand.Parameters["@mp_success"].Direction = ParameterDirection.Output;
			
			oCommand.Connection.Open();
			try
			{
				oCommand.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				throw new ApplicationException(e.ToString());
			}
			finally
			{
				oCommand.Connection.Close();
			}

			// Element 0 is the success flag and element 1 is the fee text.
			string success = oCommand.Parameters["@mp_success"].Value.ToString();
			string roomFee = oCommand.Parameters["@mp_Rmfee"].Value.ToString();

			string[] iMsg ={success,roomFee};
			return iMsg;
		}

		/// <summary>
		/// 过账处理钟点房房费
		/// </summary>
		/// <param name="strAcct"></param>
		/// <param name="strRegister"></param>
		/// <param name="strRoom"></param>
		/// <param name="strRealRMFee"></param>
		/// <param name="strRoomFee"></param>
		/// <param name="strAddFeeMark"></param>
		/// <param name="strClerk"></param>
		/// <param name="strModule"></param>
		/// <returns></returns>
		public string[] TransPostRoomFeeDA(string strAcct,string strRegister,string strRoom,string strRealRMFee,string strRoomFee,string strAddFeeMark,string strClerk,string strModule)
		{
			// Posts an hourly room fee for an account and returns {success flag, @mp_transfercomm}
			// as text.
			SqlCommand oCommand = new SqlCommand();
			oCommand.Connection = con;
			oCommand.CommandText = "hy2005_cashier_p_postrmfee";
			oCommand.CommandType = CommandType.StoredProcedure;

			oCommand.Parameters.Add(new SqlParameter("@mp_acct", SqlDbType.Int));
			oCommand.Parameters.Add(new SqlParameter("@mp_register", SqlDbType.Int));
			oCommand.Parameters.Add(new SqlParameter("@mp_room", SqlDbType.VarChar,10));
			// The real and charged fees are sent as VarChar text of up to 30 characters, so the
			// procedure does the numeric conversion.
			oCommand.Parameters.Add(new SqlParameter("@mp_realrmfee", SqlDbType.VarChar,30));
			oCommand.Parameters.Add(new SqlParameter("@mp_rmfee", SqlDbType.VarChar,30));
			// strAddFeeMark goes into a TinyInt, so only numeric text in the range 0 to 255 passes
			// conversion.
			oCommand.Parameters.Add(new SqlParameter("@mp_addrmfee", SqlDbType.TinyInt));
			oCommand.Parameters.Add(new SqlParameter("@mp_clerk", SqlDbType.VarChar,5));
			// Only the module name is NVarChar here; the other text parameters are VarChar.
			oCommand.Parameters.Add(new SqlParameter("@mp_module", SqlDbType.NVarChar,60));

			oCommand.Parameters["@mp_acct"].Value = strAcct;
			oCommand.Parameters["@mp_register"].Value = strRegister;
			oCommand.Parameters["@mp_room"].Value = strRoom;
			oCommand.Parameters["@mp_realrmfee"].Value = strRealRMFee;
			oCommand.Parameters["@mp_rmfee"].Value = strRoomFee;
			oCommand.Parameters["@mp_addrmfee"].Value = strAddFeeMark;
			oCommand.Parameters["@mp_clerk"].Value = strClerk;
			oCommand.Parameters["@mp_module"].Value = strModule;

            oCommand.Parameters.Add(new SqlParameter("@mp_success", SqlDbType.TinyInt));
            oCommand.Parameters["@mp_success"].Direction = ParameterDirection.Output;

            oCommand.Parameters.Add(new SqlParameter("@mp_transfercomm", SqlDbType.VarChar, 200));
            oCommand.Parameters["@mp_transfercomm"].Direction = ParameterDirection.Output;

			oCommand.Connection.Open();
			try
			{
				oCommand.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				throw new ApplicationException(e.ToString());
			}
			finally
			{
				oCommand.Connection.Close();
			}

            // The empty defaults are overwritten on the next two lines, and the values are taken
            // with ToString, so DBNull outputs come back as empty strings.
            string[] iMsg = { "", "" };
            iMsg[0] = oCommand.Parameters["@mp_success"].Value.ToString();
            iMsg[1] = oCommand.Parameters["@mp_transfercomm"].Value.ToString();
			return iMsg;
		}

        /// <summary>
        /// Sums fees for the selected registers and item serials and returns the procedure's result
        /// sets.
        /// </summary>
        public DataSet GetSumFeeByItemSelDA(string strRegisterList, string strSerialList)
        {
            SqlCommand oCommand = new SqlCommand();
            oCommand.Connection = con;
            oCommand.CommandText = "hy2005_Cashier_P_GetSumFeeByItemSel";
            oCommand.CommandType = CommandType.StoredProcedure;

            // Text parameters have no length cap, unlike the 2000-character VarChar lists used for
            // the unit invoice list.
            oCommand.Parameters.Add(new SqlParameter("@strRegisterList", SqlDbType.Text));
            oCommand.Parameters.Add(new SqlParameter("@strSerialList", SqlDbType.Text));

            oCommand.Parameters["@strRegisterList"].Value = strRegisterList;
            oCommand.Parameters["@strSerialList"].Value = strSerialList;
            // This replaces the adapter's previous SelectCommand, as in the other DataSet methods.
            commandAdp.SelectCommand = oCommand;
            DataSet dd = new DataSet();
            try
            {
                // Fill leaves the connection state to the adapter, as in the other DataSet
                // methods; any error is rethrown as ApplicationException.
                commandAdp.Fill(dd);
            }
            catch (Exception e)
            {
                throw new ApplicationException(e.ToString());
            }
            return dd;
        }
    }
}
