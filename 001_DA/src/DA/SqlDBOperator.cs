using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Text;

namespace DA
{
	/// <summary>
	/// Implements methods to create, open and close a SQL Server connection and to
	/// access database records on the connection.
	/// </summary>
	class SqlDBOperator : DBOperator
	{
		/// <summary>
		/// Null until a constructor assigns it; every member below dereferences it without a check.
		/// </summary>
		private SqlConnection conn;
		/// <summary>
		/// One command and one adapter are reused by every call, so parameters, text and
		/// transaction from one call stay until the next call overwrites them.
		/// </summary>
		private SqlCommand    sqlCmd = new SqlCommand();
		private SqlDataAdapter daSQL = new SqlDataAdapter();
		private SqlTransaction trans;
		/// <summary>
		/// Set by BeginTrans and cleared by CommitTrans or RollbackTrans; while true, each query
		/// method attaches trans to the shared command.
		/// </summary>
		private bool inTransaction = false;		
		/// <summary>
		/// When true, Close leaves the connection open so the pool can hand it out again.
		/// </summary>
		private bool pooled = false;

		/// <summary>
		/// Initiates a SQLDBOperator instance. 
		/// data source is read from system configuration class DBConnection
		/// </summary>
		public SqlDBOperator()
		{
			conn = new SqlConnection(AppConfig.DBConnectionString);
			sqlCmd.Connection = conn;
		}

		/// <summary>
		/// Initiates a SQLDBOperator with the specified Sql connection string.
		/// </summary>
		/// <param name="sConnection">SQL connection string</param>
		public SqlDBOperator(string sConnection)
		{
			conn = new SqlConnection( sConnection);
			sqlCmd.Connection = conn;
		}

		public SqlDBOperator(SqlConnection Sqlconn)
		{
			conn = Sqlconn;
			sqlCmd.Connection = Sqlconn;
		}

		/// <summary>
		/// Gets the current state of the connection.
		/// </summary>
		public override ConnectionState State
		{
			get
			{
				return conn.State;
			}
		}

		/// <summary>
		/// Gets the application data command.
		/// </summary>
		public override IDbCommand Command
		{
			get
			{
				// The transaction is attached on every read, because SqlClient rejects a command
				// on a connection with a pending transaction unless the command carries it.
				if (inTransaction)
					sqlCmd.Transaction = trans;
				
					return sqlCmd;
				
			}
		}

		/// <summary>
		/// Gets the Connection property from the SqlConnection object.
		/// </summary>
		public override IDbConnection Connection
		{
			get
			{
				return conn;
			}
		}

		/// <summary>
		/// Gets the Transaction property from the SqlTransaction object.
		/// </summary>
		public override IDbTransaction Transaction
		{
			get
			{
				return trans;
			}
		}
		
		/// <summary>
		/// Gets the transaction status
		/// </summary>
		public override bool InTransaction
		{
			get
			{
				return inTransaction;
			}
		}

		/// <summary>
		/// Sets the Pooled property in the SqlDBOperator object.
		/// </summary>
		public override bool Pooled
		{
			set
			{
				pooled = value;
			}
		}


		/// <summary>
		/// Opens the database connection using the parameters set by the constructor.
		/// </summary>
		public override void Open()
		{
			
			// Compares the enum's name, so only the Open state skips the call; Connecting, Broken
			// and Closed all reach conn.Open.
			if (conn.State.ToString().ToUpper()!="OPEN")
			{
				try
				{
					conn.Open();
				}
				catch (SqlException e)
				{
					// RaiseException throws a DBException carrying the message.
					this.RaiseException("SQL SERVER信息:数据库连接出错，请检查连接串!" + e.Message);
				}
			}
		}
		
		/// <summary>
		/// Closes any open database connections, the SqlCommand and SqlDataAdapter objects.
		/// </summary>
		public override void Close()
		{
			// A pooled operator keeps its connection open, but the command and adapter are
			// disposed in either case.
			if (!pooled)
				if (conn.State.ToString().ToUpper()=="OPEN")
					conn.Close();
			
            if (sqlCmd!=null) sqlCmd.Dispose();  
            if (daSQL!=null) daSQL.Dispose();  
		}

		/// <summary>
		/// Starts a database transaction
		/// </summary>
		public override void BeginTrans()
		{
			// The connection must already be open; BeginTransaction throws on a closed connection.
			trans = conn.BeginTransaction();
			inTransaction = true;
		}

		/// <summary>
		/// Commits the current transaction.
		/// </summary>
		public override void CommitTrans()
		{
			// Calling this with no BeginTrans first throws NullReferenceException, because trans
			// is still null.
			trans.Commit(); 
			inTransaction = false;
		}

		/// <summary>
		/// Rolls back a transaction from a pending state.
		/// </summary>
		public override void RollbackTrans()
		{
			trans.Rollback(); 
			inTransaction = false;
		}

		/// <summary>
		/// Runs the given parameterized SQL query either through a immediate database connection or an
		/// already running transaction.
		/// </summary>
		/// <param name="sSQL">SQL query string</param>
		/// <param name="strParams">Parameter name array</param>
		/// <param name="strValues">Parameter value array that has a corresponding order with the parameter array.</param>
		/// <returns>Returns true if success; an error throws DBException.</returns>
		public override bool ExecQry(string sSQL, string[] strParams, object[] strValues)
		{
			if (inTransaction)
				sqlCmd.Transaction = trans;
			
			// Only the lengths are checked; if strParams is non-null and strValues is null, this
			// line throws NullReferenceException. A null strParams runs the SQL with no
			// parameters.
			if (strParams != null && strParams.Length != strValues.Length)
			{
				throw new DBException("SQL SERVER信息:参数不匹配");
			}

			try
			{
				// Clearing is needed because the shared command still holds the previous call's
				// parameters.
				sqlCmd.Parameters.Clear();

				if (strParams != null)
				{
					for (int i=0; i<strParams.Length; i++)
					{
						// Names and values are matched by index, e.g. {"@id","@name"} with {5,"x"}
						// binds @id=5 and @name="x".
						sqlCmd.Parameters.Add(strParams[i], strValues[i]);
					}
				}

				sqlCmd.CommandText = sSQL;
				sqlCmd.CommandType = CommandType.Text;
				sqlCmd.ExecuteNonQuery();

				return true;
			}
			catch (SqlException e)
			{
				this.RaiseException("执行SQL语句时出错："+sSQL+"\n<Br>SQL SERVER信息:" + e.Message);
				// Only SqlException is caught here; a cast or conversion error escapes to the
				// caller.
				return false;
			}
		}

		/// <summary>
		/// Runs the given parameterized SQL query either through a immediate database connection or an
		/// already running transaction.
		/// </summary>
		/// <param name="sSQL">SQL query string</param>
		/// <param name="strParam">Parameter name string</param>
		/// <param name="objValue">Parameter value</param>
		/// <returns>Returns true if success; an error throws DBException.</returns>
		public override bool ExecQry(string sSQL, string strParam, object objValue)
		{
			if (inTransaction)
				sqlCmd.Transaction = trans;
			
			try
			{
				sqlCmd.Parameters.Clear();

					if (strParam != null)
					{
						sqlCmd.Parameters.Add(strParam, objValue);
					}


				sqlCmd.CommandText = sSQL;
				sqlCmd.CommandType = CommandType.Text;
				sqlCmd.ExecuteNonQuery();

				return true;
			}
			catch (SqlException e)
			{
				this.RaiseException("执行SQL语句时出错："+sSQL+"\n<Br>SQL SERVER信息:" + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Runs the given parameterized SQL query either through a immediate database connection or an
		/// already running transaction.
		/// </summary>
		/// <param name="sSQL">SQL query string</param>
		/// <param name="cmdParams">An array. Each instance holds a parameter's name, type, direction and value</param>
		/// <returns>Returns true if success; an error throws DBException.</returns>
		public override bool ExecQry(string sSQL, DBParameter[] cmdParams)
		{
			if (inTransaction)
				sqlCmd.Transaction = trans;

			try
			{
				sqlCmd.Parameters.Clear();
				sqlCmd.CommandText = sSQL;
				sqlCmd.CommandType = CommandType.Text;

                // PrepareParameter also resets OutParams, so when cmdParams is null, OutParams
                // keeps the previous call's entries.
                if (cmdParams != null)
                    PrepareParameter(cmdParams);

				sqlCmd.ExecuteNonQuery();

				return true;
			}
			catch (SqlException e)
			{
				this.RaiseException("执行SQL语句时出错："+sSQL+"\n<Br>SQL SERVER信息:" + e.Message);
				return false;
			}

		}

		/// <summary>
		/// Runs the given parameterized SQL query through the transaction connection provided by the
		/// DbTrans.
		/// </summary>
		/// <param name="sSQL">SQL query string</param>
		/// <param name="DbTrans">Database transaction connection</param>
		/// <returns></returns>
		public override bool ExecQry(string sSQL, IDbTransaction DbTrans)
		{
			try
			{
				// The command stays bound to this transaction after the call, and later calls that
				// are not in a transaction do not reset it.
				sqlCmd.Transaction =(SqlTransaction)DbTrans;
				sqlCmd.Parameters.Clear();
				sqlCmd.CommandText = sSQL;
				sqlCmd.CommandType = CommandType.Text;
				sqlCmd.ExecuteNonQuery();

				return true;
			}
			catch (SqlException e)
			{
				this.RaiseException("执行SQL语句时出错："+sSQL+"\n<Br>SQL SERVER信息:" + e.Message);
				return false;
			}

		}
		
		/// <summary>
		/// Runs a group of SQL queries in array strings in a transaction mode.  All queries either
		/// succeed or fail at the same time.
		/// </summary>
		/// <param name="sSQLArray">Array that holds SQL query strings</param>
		/// <returns></returns>
		public override bool TransExec(string[] sSQLArray)
		{
			string sError = "";
			if (sSQLArray == null)
				return false;

			// Uses a local transaction that does not set inTransaction, so ExecuteQuery and the
			// other methods see no transaction during the batch.
			SqlTransaction tr = conn.BeginTransaction();

			try
			{
				sqlCmd.Transaction = tr;
				sqlCmd.Parameters.Clear();

				for (int i = 0; i < sSQLArray.Length; i++) 
				{
					// Null and whitespace-only entries are skipped; an empty array commits an
					// empty transaction and returns true.
					if ((sSQLArray[i] != null) && (sSQLArray[i].Trim() != ""))
					{
						// Holds only the statement currently running, so the error message names
						// the statement that failed.
						sError = sSQLArray[i]+";";
						sqlCmd.CommandText = sSQLArray[i] ;
						sqlCmd.CommandType = CommandType.Text;
						sqlCmd.ExecuteNonQuery();
					}
				}

				tr.Commit();

				return true;

			}
			catch(SqlException e)
			{
				// Only SqlException triggers a rollback; any other exception leaves tr open.
				tr.Rollback();
				this.RaiseException("执行SQL语句时出错："+sError+"\n<Br>SQL SERVER信息:" + e.Message);
				return false;
			}
		
		}
		
		/// <summary>
		/// Runs a SQL query in the string to the database in a mode that returns data in a database 
		/// via a DataSet object.
		/// </summary>
		/// <param name="sSQL">SQL query string</param>
		/// <returns>A DataSet object that holds the retrieved records from the database</returns>
		public override DataSet QryDataSet(string sSQL)
		{
			if (inTransaction)
				sqlCmd.Transaction = trans;

			try
			{
				DataSet ds = new DataSet() ;

				sqlCmd.Parameters.Clear();
				sqlCmd.CommandText = sSQL;
				sqlCmd.CommandType = CommandType.Text;
				daSQL.SelectCommand = sqlCmd;
				// AddWithKey also loads primary-key schema, so the returned tables carry keys and
				// constraints.
				daSQL.MissingSchemaAction = MissingSchemaAction.AddWithKey;
				daSQL.Fill(ds);

				return ds;
			}
			catch (SqlException e)
			{
				this.RaiseException("执行SQL语句时出错："+sSQL+"\n<Br>SQL SERVER信息:" + e.Message);
				return null;
			}

		}		

		/// <summary>
		/// Runs a SQL query in the string to the database in a mode that returns data in a database 
		/// via a DataSet object.
		/// </summary>
		/// <param name="sSQL">SQL query string</param>
		/// <param name="sTableName">Name of the table to fill in the DataSet</param>
		/// <returns>A DataSet object that holds the returned records from the database</returns>
		public override DataSet QryDataSet(string sSQL, string sTableName)
		{
			if (inTransaction)
				sqlCmd.Transaction = trans;

			try
			{
				DataSet ds = new DataSet() ;

				sqlCmd.Parameters.Clear();
				sqlCmd.CommandText = sSQL;
				sqlCmd.CommandType = CommandType.Text;
				daSQL.SelectCommand = sqlCmd;
				daSQL.MissingSchemaAction = MissingSchemaAction.AddWithKey;
				daSQL.Fill(ds,sTableName);

				return ds;
			}
			catch (SqlException e)
			{
				this.RaiseException("执行SQL语句时出错："+sSQL+"\n<Br>SQL SERVER信息:" + e.Message);
				return null;
			}

		}		
				

		/// <summary>
		/// Runs a group of SQL queries in a array string to the database in a mode that returns a group
		/// of data in a database via a DataSet object with the format of table0, table1, ..., e.g.
		/// In this function, the order is as such that first query in the array is returned as the first
		/// table in the returned DataSet. 
		/// </summary>
		/// <param name="sSQLArray">Array that holds SQL query</param>
		/// <returns>A group of records in the form of tables from the database via a DataSet object</returns>
		public override DataSet QryDataSet(string[] sSQLArray)
		{
			string sError = "";

			if (inTransaction)
				sqlCmd.Transaction = trans;

			try
			{
				DataSet	dataSet = new DataSet();

				sqlCmd.Parameters.Clear();

				// Table names use the array index, so skipped blank entries leave gaps, e.g.
				// {"q1", "", "q3"} yields Table0 and Table2.
				for (int i = 0 ; i <= sSQLArray.Length - 1; i++) 
				{
					if ((sSQLArray[i] != null) && (sSQLArray[i].Trim() != "")) 
					{
						// Accumulates every statement run so far, so the error text lists the
						// whole batch up to the failure.
						sError = sError + sSQLArray[i]+";" ;
						sqlCmd.CommandText = sSQLArray[i] ;
						sqlCmd.CommandType = CommandType.Text;
						daSQL.SelectCommand = sqlCmd;
						daSQL.MissingSchemaAction = MissingSchemaAction.AddWithKey;
						daSQL.Fill(dataSet, "Table" + i.ToString());

					}
				}

				return dataSet;
			}
			catch (SqlException e)
			{
				this.RaiseException("执行SQL语句时出错："+sError+"\n<Br>SQL SERVER信息:" + e.Message);
				return null;
			}

		}
		
		/// <summary>
		/// Runs a SQL query in the string to return a scalar, which is usually a string value to 
		/// indicate the first cell of the returned record set from the database. All other results will
		/// be ignored.
		/// </summary>
		/// <param name="sSQL">SQL query string</param>
		/// <returns>A scalar value of the object type</returns>
		public override object QueryScalar(string sSQL)
		{
			if (inTransaction)
				sqlCmd.Transaction = trans;

			try
			{
				sqlCmd.Parameters.Clear();
				sqlCmd.CommandText = sSQL;
				sqlCmd.CommandType = CommandType.Text;
				
				return sqlCmd.ExecuteScalar();
			}
			catch (SqlException e)
			{
				this.RaiseException("执行SQL语句时出错："+sSQL+"\n<Br>SQL SERVER信息:" + e.Message);
				return null;
			}
			
		}
		
		/// <summary>
		/// Runs a SQL query in the string to return a result in a data reader result set.
		/// </summary>
		/// <param name="sSQL">SQL query string</param>
		/// <returns>A data reader to hold the returned records from the database</returns>
		public override IDataReader QueryReader(string sSQL)
		{
			if (inTransaction)
				sqlCmd.Transaction = trans;
			
			try
			{
				sqlCmd.Parameters.Clear();
				sqlCmd.CommandText = sSQL;
				sqlCmd.CommandType = CommandType.Text;
				
				// The reader keeps the connection busy until the caller closes it.
				return sqlCmd.ExecuteReader(); 
			}
			catch (SqlException e)
			{
				this.RaiseException("执行SQL语句时出错："+sSQL+"\n<Br>SQL SERVER信息:" + e.Message);
				return null;
			}
		}

		/// <summary>
		/// Runs a stored procedure and returns true or false.
		/// </summary>
		/// <param name="sStoName">Stored procedure name</param>
		/// <param name="cmdParams">An array. Each instance holds a parameter's name, type, direction and value</param>
		/// <returns></returns>
		public override bool ExecSto(string sStoName, DBParameter[] cmdParams)
		{
			// Like the query methods, this attaches trans so the procedure runs inside any
			// transaction that BeginTrans began.
			if (inTransaction)
				sqlCmd.Transaction = trans;

			try
			{
				sqlCmd.Parameters.Clear();
				sqlCmd.CommandText = sStoName;
				sqlCmd.CommandType = CommandType.StoredProcedure;

                if (cmdParams != null)
                    PrepareParameter(cmdParams);

				sqlCmd.ExecuteNonQuery();

				return true;
			}
			catch (SqlException e)
			{
				this.RaiseException("执行存储过程时出错："+sStoName+"\n<Br>SQL SERVER信息:" + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Runs a stored procedure that returns a data reader result set.
		/// </summary>
		/// <param name="sStoName">Stored procdure name</param>
		/// <param name="cmdParams">An array. Each instance holds a parameter's name, type, direction and value</param>
		/// <returns></returns>
		public override IDataReader StoReader(string sStoName, DBParameter[] cmdParams)
		{
			if (inTransaction)
				sqlCmd.Transaction = trans;

			try
			{
				sqlCmd.Parameters.Clear();
				sqlCmd.CommandText = sStoName;
				sqlCmd.CommandType = CommandType.StoredProcedure;
                
 				if (cmdParams != null)
                    PrepareParameter(cmdParams);
				
				// Output parameter values are not available until the reader is closed.
				return sqlCmd.ExecuteReader(); //Notes: Use ExecuteReader() cannot get output value
			}
			catch (SqlException e)
			{
				this.RaiseException("执行存储过程时出错："+sStoName+"\n<Br>SQL SERVER信息:" + e.Message);
				return null;
			}
		}
		
		/// <summary>
		/// Runs a stored procedure that returns a DataSet result set.
		/// </summary>
		/// <param name="sStoName">Stored procdure name</param>
		/// <param name="cmdParams">An array. Each instance holds a parameter's name, type, direction and value</param>
		/// <returns></returns>
		public override DataSet StoDataSet(string sStoName, DBParameter[] cmdParams)
		{
			if (inTransaction)
				sqlCmd.Transaction = trans;

			try
			{
				DataSet ds = new DataSet() ;

				sqlCmd.Parameters.Clear();
				sqlCmd.CommandText = sStoName;
				sqlCmd.CommandType = CommandType.StoredProcedure;

				if (cmdParams != null)
					PrepareParameter(cmdParams);

				daSQL.SelectCommand = sqlCmd;
				daSQL.MissingSchemaAction = MissingSchemaAction.AddWithKey;
				daSQL.Fill(ds);

				return ds;
			}
			catch (SqlException e)
			{
				this.RaiseException("执行存储过程时出错："+sStoName+"\n<Br>SQL SERVER信息:" + e.Message);
				return null;
			}
		}


		/// <summary>
		/// Executes a stored procedure and returns the values of its output parameters
		/// </summary>
		/// <param name="sStoName"></param>
		/// <param name="cmdParams"></param>
		/// <returns></returns>
		public override object[] StoValues(string sStoName, DBParameter[] cmdParams)
		{
			if (inTransaction)
				sqlCmd.Transaction = trans;

			try
			{
				sqlCmd.Parameters.Clear();
				sqlCmd.CommandText = sStoName;
				sqlCmd.CommandType = CommandType.StoredProcedure;
                            
 				if (cmdParams != null)
                    PrepareParameter(cmdParams);

				sqlCmd.ExecuteNonQuery();
				// Reads the values PrepareParameter collected, in the order of the non-Input
				// entries of cmdParams.
				return OutputParameterValues();
			}
			catch (SqlException e)
			{
				this.RaiseException("执行存储过程时出错："+sStoName+"\n<Br>SQL SERVER信息:" + e.Message);
				return null;
			}
		}

		protected override object ExecuteQuery(string storedProcedure, Hashtable parameters, QueryType type)
		{
			if (inTransaction)
				sqlCmd.Transaction = trans;

			object		objRet = null;
			sqlCmd.CommandType = CommandType.StoredProcedure;
			sqlCmd.CommandText = storedProcedure;
			sqlCmd.Parameters.Clear();
			if (parameters != null)
			{
				foreach (string key in parameters.Keys)
				{
					// A key starting with "0:" marks an InputOutput parameter: "0:total" becomes
					// @total, and its value is written back under the same key.
					if (key.StartsWith("0:"))
						sqlCmd.Parameters.Add("@" + key.Substring(2), parameters[key]).Direction = ParameterDirection.InputOutput;
					else
						sqlCmd.Parameters.Add("@" + key, parameters[key]);
				}
			}
			
			try
			{
				switch (type)
				{
					case QueryType.None:
						objRet = sqlCmd.ExecuteNonQuery();
						break;					
					case QueryType.DataReader:
						// For DataReader, output values read below may not be filled yet, because
						// the reader is still open.
						objRet = sqlCmd.ExecuteReader();
						break;
				}

				if (parameters != null)
				{
					foreach (SqlParameter p in sqlCmd.Parameters)
						if (p.Direction == ParameterDirection.InputOutput || p.Direction == ParameterDirection.Output)
							parameters[p.ParameterName.Replace("@", "0:")] = p.Value;
				}
			}
			catch (SqlException e)
			{
				this.RaiseException("执行存储过程时出错："+storedProcedure+"\n<Br>SQL SERVER信息:" + e.Message);
				return null;
			}
			return objRet;
		}

		private void PrepareParameter(DBParameter[] cmdParams)
		{
			// OutParams is shared state on the operator, so each preparation resets it.
			OutParams.Clear() ;

			foreach (DBParameter cmdParam in cmdParams)
			{

				SqlParameter myParameter = new SqlParameter();
				myParameter.ParameterName = cmdParam.DBParamName;
				switch (cmdParam.DBParamDirection)
				{
					case DBParameterDirection.Input :
						myParameter.Direction = ParameterDirection.Input;
						break ;
					case DBParameterDirection.InputOutput :
						myParameter.Direction = ParameterDirection.InputOutput;
						break ;
					case DBParameterDirection.Output :
						myParameter.Direction = ParameterDirection.Output;
						break ;
					case DBParameterDirection.ReturnValue :
						myParameter.Direction = ParameterDirection.ReturnValue;
						break ;

				} //switch

				switch (cmdParam.DBParamType)
				{
					case DBParameterType.Int :
						myParameter.SqlDbType = SqlDbType.Int;
						// Each value goes through Convert, so a value that does not convert throws
						// here; that is an InvalidCastException or a FormatException, not a
						// SqlException.
						myParameter.Value = Convert.ToInt32(cmdParam.DBParamValue);
						break ;
					case DBParameterType.String :
						myParameter.SqlDbType = SqlDbType.VarChar;
						myParameter.Value = Convert.ToString(cmdParam.DBParamValue);
						break ;
					case DBParameterType.Number :
						myParameter.SqlDbType = SqlDbType.Decimal;
						myParameter.Value = Convert.ToDecimal(cmdParam.DBParamValue);
						break ;
					case DBParameterType.DateTime :
						myParameter.SqlDbType = SqlDbType.DateTime;
						myParameter.Value = Convert.ToDateTime(cmdParam.DBParamValue);
						break ;
					case DBParameterType.Text :
						myParameter.SqlDbType = SqlDbType.Text;
						myParameter.Value = Convert.ToString(cmdParam.DBParamValue);
						break ;
					case DBParameterType.Blob :
						myParameter.SqlDbType = SqlDbType.Image;
						myParameter.Value = cmdParam.DBParamValue;
						break ;
					// Cursor sets no Value, so for Input direction the parameter is sent without
					// a value.
					case DBParameterType.Cursor :
						break ;

				} //switch
				if (cmdParam.DBParamSize > 0)
					myParameter.Size = cmdParam.DBParamSize;
				sqlCmd.Parameters.Add(myParameter);

				// InputOutput, Output and ReturnValue are all collected, in array order.
				if (myParameter.Direction != ParameterDirection.Input)
					OutParams.Add(myParameter);

			} //foreach

		} //PrepareParameter
 
		private object[] OutputParameterValues()
		{
			object[] objs = new object[OutParams.Count];
			for (int i = 0; i < OutParams.Count; i++)
			{
				objs[i] = ((SqlParameter)OutParams[i]).Value;
			}

			return objs;
		}

		#region Codegen Utilities

		public override string GetSvrDayTime(string sSQL)
		{
			if (sSQL == null)
				sSQL = "select Convert(char(19),getdate(),21)";

			SqlDataReader dr = (SqlDataReader)QueryReader(sSQL);
			// Returned unchanged when the query yields no row.
			string sDayTime = "0000-00-00 00:00:00";
			if (dr.Read())
				sDayTime = dr.GetString(0);
			dr.Close();
			return sDayTime;
		}

		public override string GetNextSvrDay(string sSQL)
		{
			if (sSQL == null)
				sSQL = "select Convert(char(19),dateadd(month,1,getdate()),21)";

			// The default query yields "yyyy-mm-dd hh:mi:ss" (style 21 cut to 19 chars), so the
			// first 10 characters are the date, e.g. "2024-03-05".
			return GetSvrDayTime(sSQL).Substring(0,10);
		}

		public override string GetPrevSvrDay(string sSQL)
		{
			if (sSQL == null)
				sSQL = "select Convert(char(19),dateadd(month,-1,getdate()),21)";

			return GetSvrDayTime(sSQL).Substring(0,10);
		}

		#endregion


}
}
