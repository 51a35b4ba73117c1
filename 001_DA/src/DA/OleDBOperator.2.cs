using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Collections;

namespace DA
{
	/// <summary>
	/// Summary description for OleDBOperator.
	/// </summary>
	sealed class OleDBOperator : DBOperator
	{
		/// <summary>
		/// Always built from AppConfig, because OleDBOperator has no other constructor.
		/// </summary>
		private OleDbConnection conn;
		private OleDbCommand oleDBCmd = new OleDbCommand();
		private OleDbDataAdapter daOleDB = new OleDbDataAdapter();
		private OleDbTransaction trans;
		private bool inTransaction = false;

		/// <summary>
		/// Initiates a OLeDBOperator instance. 
		/// </summary>
		public OleDBOperator()
		{
			conn = new OleDbConnection(AppConfig.DBConnectionString);
			oleDBCmd.Connection = conn;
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
		/// Return the application data command.
		/// </summary>
		public override IDbCommand Command
		{
			get
			{
				if (inTransaction)
					oleDBCmd.Transaction = trans;
				
				return oleDBCmd;
			}
		}

		/// <summary>
		/// Gets the Connection property from the OleDbConnection object.
		/// </summary>
		public override IDbConnection Connection
		{
			get
			{
				return conn;
			}
		}
		/// <summary>
		/// Gets the Transaction property from the OleDbTransaction object.
		/// </summary>
		public override IDbTransaction Transaction
		{
			get
			{
				return trans;
			}
		}

		public override bool InTransaction
		{
			get
			{
				return inTransaction;
			}
		}

		/// <summary>
		/// Sets the Pooled property in the OleDBOperator object.
		/// OLeDB does not support pooling.
		/// </summary>
		public override bool Pooled
		{
			set
			{
				// Connection pooling is not supported.
			}
		}

		/// <summary>
		/// Opens the database connection using the parameters set by the constructor.
		/// </summary>
		public override void Open()
		{
			if (conn.State.ToString().ToUpper() != "OPEN") 
			{
				try
				{
					conn.Open();
				}
				catch (OleDbException e)
				{
					this.RaiseException("OLE DB信息:数据库连接出错，请检查连接串!" + e.Message);
				}
			}
		}
		
		/// <summary>
		/// Closes any open database connections and the OleDbCommand objects.
		/// </summary>
		public override void Close()
		{
			if (conn.State.ToString().ToUpper()=="OPEN") conn.Close();
			oleDBCmd.Dispose();            
			daOleDB.Dispose();                
		}

		public override void BeginTrans()
		{
			trans = conn.BeginTransaction();
			inTransaction = true;
		}

		public override void CommitTrans()
		{
			trans.Commit(); 
			inTransaction = false;
		}

		public override void RollbackTrans()
		{
			trans.Rollback(); 
			inTransaction = false;
		}


		/// <summary>
		/// Runs the given SQL query either through a immediate database connection or an
		/// already running transaction. Parameters are not passed to OLE DB.
		/// </summary>
		/// <param name="sSQL">SQL query string</param>
		/// <param name="strParams">Parameter name array</param>
		/// <param name="strValues">Parameter value array that has a corresponding order with the parameter array</param>
		/// <returns></returns>
		public override bool ExecQry(string sSQL, string[] strParams, object[] strValues)
		{
			if (inTransaction)
				oleDBCmd.Transaction = trans;
			
			// Only the lengths are checked; the names and values are never bound, and the SQL runs
			// as is.
			if (strParams != null && strParams.Length != strValues.Length)
			{
				Exception e = new Exception("SQL SERVER信息:参数不匹配");
				throw e;
			}


			try
			{
				oleDBCmd.Parameters.Clear();

				oleDBCmd.CommandText = sSQL;
				oleDBCmd.CommandType = CommandType.Text;
				oleDBCmd.ExecuteNonQuery();

				return true;
			}
			catch (OleDbException e)
			{
				this.RaiseException("执行SQL语句时出错："+sSQL+"\n<Br>SQL SERVER信息:" + e.Message);
				return false;
			}
		}

		public override bool ExecQry(string sSQL, string strParam, object objValue)
		{
			if (inTransaction)
				oleDBCmd.Transaction = trans;
			
			try
			{
				oleDBCmd.Parameters.Clear();

				oleDBCmd.CommandText = sSQL;
				oleDBCmd.CommandType = CommandType.Text;
				oleDBCmd.ExecuteNonQuery();

				return true;
			}
			catch (OleDbException e)
			{
				this.RaiseException("执行SQL语句时出错："+sSQL+"\n<Br>SQL SERVER信息:" + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Runs the given SQL query either through a immediate database connection or an
		/// already running transaction.
		/// </summary>
		/// <param name="sSQL">SQL query string</param>
		/// <param name="cmdParams">An array. Each instance holds a parameter's name, type, direction and value</param>
		/// <returns></returns>
		public override bool ExecQry(string sSQL, DBParameter[] cmdParams)
		{
			if (inTransaction)
				oleDBCmd.Transaction = trans;

			try
			{
				// cmdParams is ignored; no parameters reach the command.
				oleDBCmd.Parameters.Clear();
				oleDBCmd.CommandText = sSQL;
				oleDBCmd.CommandType = CommandType.Text;

				oleDBCmd.ExecuteNonQuery();

				return true;
			}
			catch (OleDbException e)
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
				// The command stays bound to DbTrans after the call.
				oleDBCmd.Transaction =(OleDbTransaction)DbTrans;
				oleDBCmd.Parameters.Clear();
				oleDBCmd.CommandText = sSQL;
				oleDBCmd.CommandType = CommandType.Text;
				oleDBCmd.ExecuteNonQuery();

				return true;
			}
			catch (OleDbException e)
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

			// The connection must already be open; local transaction, inTransaction stays false.
			OleDbTransaction tr = conn.BeginTransaction();

			try
			{
				oleDBCmd.Transaction = tr;
				oleDBCmd.Parameters.Clear();

				for (int i = 0; i < sSQLArray.Length; i++) 
				{
					// Null and blank entries are skipped; an empty array commits an empty
					// transaction and returns true.
					if ((sSQLArray[i] != null) && (sSQLArray[i].Trim() != ""))
					{
						sError = sSQLArray[i]+";";
						oleDBCmd.CommandText = sSQLArray[i] ;
						oleDBCmd.CommandType = CommandType.Text;
						oleDBCmd.ExecuteNonQuery();
					}
				}

				tr.Commit();

				return true;

			}
			catch(OleDbException e)
			{
				// Only OleDbException triggers a rollback.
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
				oleDBCmd.Transaction = trans;

			try
			{
				DataSet ds = new DataSet() ;

				oleDBCmd.Parameters.Clear();
				oleDBCmd.CommandText = sSQL;
				oleDBCmd.CommandType = CommandType.Text;
				daOleDB.SelectCommand = oleDBCmd;
				// Ignore adds no columns that the DataSet lacks; with a new DataSet no table gets
				// columns, whereas the SQL Server version uses AddWithKey.
				daOleDB.MissingSchemaAction = MissingSchemaAction.Ignore;
				daOleDB.Fill(ds);

				return ds;
			}
			catch (OleDbException e)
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
		/// <returns>A DataSet object that holds the returned records from the database</returns>
		public override DataSet QryDataSet(string sSQL, string sTableName)
		{
			if (inTransaction)
				oleDBCmd.Transaction = trans;

			try
			{
				DataSet ds = new DataSet() ;

				oleDBCmd.Parameters.Clear();
				oleDBCmd.CommandText = sSQL;
				oleDBCmd.CommandType = CommandType.Text;
				daOleDB.SelectCommand = oleDBCmd;
				daOleDB.MissingSchemaAction = MissingSchemaAction.Ignore;
				daOleDB.Fill(ds,sTableName);

				return ds;
			}
			catch (OleDbException e)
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
				oleDBCmd.Transaction = trans;

			try
			{
				DataSet	dataSet = new DataSet();

				oleDBCmd.Parameters.Clear();
				for (int i = 0 ; i <= sSQLArray.Length - 1; i++) 
				{
					if ((sSQLArray[i] != null) && (sSQLArray[i].Trim() != "")) 
					{
						sError = sError + sSQLArray[i]+";" ;
						oleDBCmd.CommandText = sSQLArray[i].ToString() ;
						oleDBCmd.CommandType = CommandType.Text;
						daOleDB.SelectCommand = oleDBCmd;
						daOleDB.MissingSchemaAction = MissingSchemaAction.Ignore;
						// Skipped blank entries leave gaps in the Table names, as in the SQL
						// Server version.
						daOleDB.Fill(dataSet, "Table" + i.ToString());
					}
				}

				return dataSet;
			}
			catch (OleDbException e)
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
				oleDBCmd.Transaction = trans;

			try
			{
				oleDBCmd.Parameters.Clear();
				oleDBCmd.CommandText = sSQL;
				oleDBCmd.CommandType = CommandType.Text;

				return oleDBCmd.ExecuteScalar();
			}
			catch (OleDbException e)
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
				oleDBCmd.Transaction = trans;
			
			try
			{
				oleDBCmd.Parameters.Clear();
				oleDBCmd.CommandText = sSQL;
				oleDBCmd.CommandType = CommandType.Text;
				
				return oleDBCmd.ExecuteReader(); 
			}
			catch (OleDbException e)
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
			try
			{
				oleDBCmd.Parameters.Clear();
				// CommandType is not set, so it keeps the previous call's value, and cmdParams is
				// ignored.
				oleDBCmd.CommandText = sStoName;

				oleDBCmd.ExecuteNonQuery();

				return true;
			}
			catch (OleDbException e)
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
			try
			{
				oleDBCmd.Parameters.Clear();
				oleDBCmd.CommandText = sStoName;
				
				return oleDBCmd.ExecuteReader(); //Notes: Use ExecuteReader() cannot get output value
			}
			catch (OleDbException e)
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
			try
			{
				DataSet ds = new DataSet() ;

				oleDBCmd.Parameters.Clear();
				oleDBCmd.CommandText = sStoName;

				daOleDB.SelectCommand = oleDBCmd;
				daOleDB.MissingSchemaAction = MissingSchemaAction.Ignore;
				daOleDB.Fill(ds);

				return ds;
			}
			catch (OleDbException e)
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
			try
			{
				oleDBCmd.Parameters.Clear();
				oleDBCmd.CommandText = sStoName;

				oleDBCmd.ExecuteNonQuery();
				// OutParams is never filled in this class, so this returns an empty array unless
				// other code added entries.
				object[] objs = OutputParameterValues();
				return objs;
			}
			catch (OleDbException e)
			{
				this.RaiseException("执行存储过程时出错："+sStoName+"\n<Br>SQL SERVER信息:" + e.Message);
				return null;
			}
		}

		protected override object ExecuteQuery(string storedProcedure, Hashtable parameters, QueryType type)
		{
			if (inTransaction)
				oleDBCmd.Transaction = trans;

			object		objRet = null;
			// CommandType is not set here, unlike the SQL Server version.
			oleDBCmd.CommandText = storedProcedure;
			oleDBCmd.Parameters.Clear();
			if (parameters != null)
			{
				foreach (string key in parameters.Keys)
				{
					if (key.StartsWith("0:"))
						oleDBCmd.Parameters.Add("@" + key.Substring(2), parameters[key]).Direction = ParameterDirection.Output;
					else
						oleDBCmd.Parameters.Add("@" + key, parameters[key]);
				}
			}
			
			try
			{
				switch (type)
				{
					case QueryType.None:
						objRet = oleDBCmd.ExecuteNonQuery();
						break;					
					case QueryType.DataReader:
						objRet = oleDBCmd.ExecuteReader();
						break;
				}
			}
			catch (OleDbException e)
			{
				this.RaiseException("执行存储过程时出错："+storedProcedure+"\n<Br>SQL SERVER信息:" + e.Message);
				return null;
			}
			return objRet;


		}

		private object[] OutputParameterValues()
		{
			object[] objs = new object[OutParams.Count];
			for (int i = 0; i < OutParams.Count; i++)
			{
				objs[i] = ((OleDbParameter)OutParams[i]).Value;
			}

			return objs;
		}

		#region Codegen Utilities

		public override string GetSvrDayTime(string sSQL)
		{
			if (sSQL == null)
				sSQL = "select Convert(char(19),getdate(),21)";

			OleDbDataReader dr = (OleDbDataReader)QueryReader(sSQL);
			// The reader is never closed, so the connection stays busy after this call.
			if (dr.Read())
				return dr.GetString(0);
			else
				return "0000-00-00 00:00:00";
		}

		public override string GetNextSvrDay(string sSQL)
		{
			if (sSQL == null)
				sSQL = "select dateadd(month,1,Convert(char(19),getdate(),21))";

			return GetSvrDayTime(sSQL).Substring(0,10);
		}

		public override string GetPrevSvrDay(string sSQL)
		{
			if (sSQL == null)
				sSQL = "select dateadd(month,-1,Convert(char(19),getdate(),21))";

			return GetSvrDayTime(sSQL).Substring(0,10);
		}

		#endregion

	} //OleDbOperator

}//DA
