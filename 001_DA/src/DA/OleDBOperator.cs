/*
 * Runs SQL text and stored procedures over one OLE DB connection for the DBOperator base, reusing
 * a single command and a single data adapter for every call. Each query method clears the shared
 * command's parameters, sets its text and type, and first attaches the instance transaction when
 * BeginTrans has started one. Calls therefore run one at a time, and each call overwrites what the
 * previous one set on the command. Callers open the connection with Open before running commands.
 * An OleDbException is passed to RaiseException with the SQL or procedure name, and the method
 * then returns false or null. Close disposes the shared command and adapter.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace DA
{
	internal sealed class OleDBOperator : DBOperator
	{

		/// <summary>
		/// Every method reuses this command, so its text, type, parameters and transaction reflect
		/// only the latest call.
		/// </summary>
		private OleDbCommand oleCmd = new OleDbCommand();
		/// <summary>
		/// Used by the DataSet methods, with its SelectCommand pointed at oleCmd before each fill.
		/// </summary>
		private OleDbDataAdapter daOle = new OleDbDataAdapter();
		private OleDbConnection conn;
		private OleDbTransaction trans;
		/// <summary>
		/// When true, most methods attach trans to oleCmd before running.
		/// </summary>
		private bool inTransaction = false;
		/// <summary>
		/// When set, Close leaves the connection open but still disposes the command and adapter.
		/// </summary>
		private bool pooled = false;

		#region construction and destruction functions

		public OleDBOperator()
		{
			// The connection is only created here; Open must be called before running any command.
			conn = new OleDbConnection(AppConfig.DBConnectionString);
			oleCmd.Connection = conn;
			
		}

		public OleDBOperator(string sConnection)
		{
			conn = new OleDbConnection(sConnection);
			oleCmd.Connection = conn;

		}

		/// <summary>
		/// The caller's connection is used directly, and Close will close it unless Pooled is set.
		/// </summary>
		public OleDBOperator(OleDbConnection Oleconn)
		{
			conn = Oleconn;
			oleCmd.Connection = Oleconn;
		}
		#endregion

		#region properties
		public override ConnectionState State
		{
			get{return conn.State;}
		}

		public override IDbCommand Command
		{
			get
			{ 
				// The transaction is attached before the command is handed out, so commands a
				// caller runs through it join the open transaction.
				if(inTransaction)
					oleCmd.Transaction = trans;

				return oleCmd;
			}
		}

		public override IDbConnection Connection
		{
			get{return conn;}
		}

		public override IDbTransaction Transaction
		{
			get{return trans;}
		}

		public override bool InTransaction
		{
			get{ return inTransaction;}
		}

		public override bool Pooled
		{
			set{ pooled = value;}
		}

		#endregion


		#region overrides functions
		/// <summary>
		/// 打开数据库连接
		/// </summary>
		public override void Open()
		{
			try
			{
				// The state is compared as text, so any state other than Open, such as Closed,
				// leads to a call to Open.
				if ( conn.State.ToString().ToUpper() !="OPEN" )
					conn.Open();
			}
			catch(OleDbException oleExc)
			{
                RaiseException("OleDb信息:数据库连接出错，请检查连接串!"+
					oleExc.Message);
			}
		}
		/// <summary>
		/// 关闭数据库连接
		/// </summary>
		public override void Close()
		{
			try
			{
				// Closes only when not pooled and open; a pooled connection stays open for its
				// owner.
				if(!pooled && conn.State.ToString().ToUpper() == "OPEN")
					conn.Close();
			}
			catch(OleDbException oleExc)
			{
                RaiseException("OleDb信息:数据库关闭出错，请检查连接串!"+
					oleExc.Message);
			}

			// Disposal happens even when pooled, so the command and adapter are disposed here
			// whether or not the connection was closed.
			if(oleCmd != null)oleCmd.Dispose();
			if(daOle != null)daOle.Dispose();
		}

		public override void BeginTrans()
		{
			// Needs an open connection; the transaction is attached to oleCmd by each method
			// later, not here.
			this.trans = conn.BeginTransaction();
			inTransaction = true;
		}

		public override void CommitTrans()
		{
			// BeginTrans must have been called first, since trans is otherwise null.
			this.trans.Commit();
			inTransaction = false;

		}
		
		public override void RollbackTrans()
		{
			this.trans.Rollback();
			inTransaction = false;
		}
		/// <summary>
		/// 根据参数名数组和参数值数组执行SQL语句。
		/// 如果参数名数组与参数值数组均为空则强制参数值数组的长度与参数名数组相等
		/// 若参数名数组长度小于或者大于参数值数组的长度则抛出异常
		/// 支持事务
		/// </summary>
		/// <param name="sSQL">需要执行的SQL语句</param>
        /// <param name="strParams">参数名数组</param>
        /// <param name="strValues">参数值数组</param>
		/// <returns>布尔值</returns>
		public override bool ExecQry(string sSQL, string[] strParams, object[] strValues)
		{
			int i;

			// 如果是事务，则将本连接登记为事务连接
			if(inTransaction)
				oleCmd.Transaction = trans;

			// A count mismatch throws DBException before the command is touched; the catch below
			// handles only OleDbException, so this escapes to the caller.
			if(strParams!=null && strParams.Length != strValues.Length)
				throw new DBException("OleDb信息:参数与值不匹配!");

			try
			{
				// OLE DB binds text-command parameters by position, so named markers are rewritten
				// to "?": "where id=@id and n=@n" becomes "where id=? and n=?", and strValues must
				// follow the order the markers appear in the SQL.
				oleCmd.CommandText = ChangeQueryString(sSQL);
				oleCmd.Parameters.Clear();
				if(strParams != null)
				{
					for(i=0;i<strParams.Length;i++)
						oleCmd.Parameters.Add(strParams[i],strValues[i]);
				}

				oleCmd.CommandType = CommandType.Text;
				// The affected-row count is discarded; success means only that no OleDbException
				// was thrown.
				oleCmd.ExecuteNonQuery();
				return true;
			}
			catch(OleDbException oleExc)
			{
				RaiseException("执行SQL语句时出错："+sSQL+"\n<Br>OleDb信息:" + oleExc.Message);
				return false;
			}


		}

		/// <summary>
		/// 根据参数名和参数值执行SQL查询
		/// 支持事务
		/// </summary>
		/// <param name="sSQL">需要执行的SQL语句</param>
		/// <param name="strParam">参数名字符串</param>
		/// <param name="objValue">参数值</param>
		/// <returns>布尔值</returns>
		public override bool ExecQry(string sSQL, string strParam, object objValue)
		{
			// 如果是事务，则将本连接登记为事务连接
			if(inTransaction)
				oleCmd.Transaction = trans;

			try
			{
				// Unlike the array overload, this text is sent as given, without rewriting @
				// markers.
				oleCmd.CommandText = sSQL;
				oleCmd.Parameters.Clear();

				if(strParam != null)
					oleCmd.Parameters.Add(strParam,objValue);


				oleCmd.CommandType = CommandType.Text;
				oleCmd.ExecuteNonQuery();
				return true;
			}
			catch(OleDbException oleExc)
			{
				RaiseException("执行SQL语句时出错："+sSQL+"\n<Br>OleDb信息:" + oleExc.Message);
				return false;
			}
		}

		/// <summary>
		/// 根据参数数组执行SQL查询
		/// 支持事务
		/// </summary>
		/// <param name="sSQL">需要执行的SQL语句</param>
		/// <param name="cmdParams">参数数组</param>
		/// <returns>布尔值</returns>
		public override bool ExecQry(string sSQL, DBParameter[] cmdParams)
		{
			// 如果是事务，则将本连接登记为事务连接
			if(inTransaction)
				oleCmd.Transaction = trans;

			try
			{
				// PrepareParameter also resets OutParams for this call.
				oleCmd.Parameters.Clear();
				oleCmd.CommandText = sSQL;
				oleCmd.CommandType = CommandType.Text;

				if(cmdParams != null)
					PrepareParameter(cmdParams);

				oleCmd.ExecuteNonQuery();
				return true;
			}
			catch(OleDbException  oleExc)
			{
				RaiseException("执行SQL语句时出错："+sSQL+"\n<Br>OleDb信息:" + oleExc.Message);
				return false;
			}

		}
		/// <summary>
		/// 在指定事务中执行SQL语句
		/// </summary>
		/// <param name="sSQL">需要执行的SQL语句</param>
		/// <param name="DbTrans">事务对象</param>
		public override bool ExecQry(string sSQL, IDbTransaction DbTrans)
		{
			try
			{
				// The given transaction is used instead of the instance one, and inTransaction is
				// not consulted.
				oleCmd.Transaction = (OleDbTransaction)DbTrans;
				oleCmd.Parameters.Clear();
				oleCmd.CommandText = sSQL;
				oleCmd.CommandType = CommandType.Text;
				oleCmd.ExecuteNonQuery();
				return true;
			}
			catch(OleDbException oleExc)
			{
				RaiseException("执行SQL语句时出错："+sSQL+"\n<Br>OleDb信息:" + oleExc.Message);
				return false;
			}
		}


		/// <summary>
		/// 在一个事务中依次执行SQL语句数组，出错则回滚
		/// </summary>
		/// <param name="sSQLArray">需要执行的SQL语句数组</param>
		public override bool TransExec(string[] sSQLArray)
		{
			int i;
			string sSql="";

			// An empty array returns false without starting a transaction.
			if(sSQLArray.Length==0)
				return false;

			// This local transaction is separate from the trans field and needs an open
			// connection.
			OleDbTransaction Trans = conn.BeginTransaction(); //启动事务

			try
			{
				oleCmd.Transaction = Trans;
				oleCmd.Parameters.Clear();
				for(i=0;i<sSQLArray.Length;i++)
				{
					// Null or blank entries are skipped.
					if(sSQLArray[i] != null && !sSQLArray[i].Trim().Equals(""))
					{
						// sSql keeps the statement being run, with ";" added, so the error message
						// can name it; the command text itself has no semicolon.
						sSql = sSQLArray[i]+";";
						oleCmd.CommandText = sSQLArray[i];
						oleCmd.CommandType = CommandType.Text;
						oleCmd.ExecuteNonQuery();
					}
				}
				// All statements commit together; the first failure rolls back every earlier one.
				Trans.Commit();
				return true;
			}
			catch(OleDbException oleExc)
			{
				Trans.Rollback();
				RaiseException("执行SQL语句时出错："+sSql+"\n<Br>OleDb信息:" + oleExc.Message);
				return false;
			}
		}

		/// <summary>
		/// 根据SQL语句得到从数据库中得到相应于该SQL语句的数据集
		/// </summary>
		/// <param name="sSQL">需要执行的SQL语句</param>
		/// <returns>DataSet对象</returns>
		public override DataSet QryDataSet(string sSQL)
		{
			// 如果是事务，则将本连接登记为事务连接
			if(inTransaction)
				oleCmd.Transaction = trans;

			try
			{
				DataSet Ds = new DataSet();
				oleCmd.Parameters.Clear();
				oleCmd.CommandText = sSQL;
				oleCmd.CommandType = CommandType.Text;
				daOle.SelectCommand = oleCmd;
				// AddWithKey loads primary-key information into the filled table.
				daOle.MissingSchemaAction = MissingSchemaAction.AddWithKey;
				daOle.Fill(Ds);
				return Ds;
			}
			catch(OleDbException oleExc)
			{
				RaiseException("执行SQL语句时出错：" + sSQL + "\n<Br>OleDb信息:" + oleExc.Message);
				return null;
			}
		}

		/// <summary>
		/// 根据SQL语句得到从数据库中得到相应于该SQL语句的数据集
		/// </summary>
		/// <param name="sSQL">需要执行的SQL语句</param>
		/// <param name="sTableName">DataSet对象中的表名</param>
		/// <returns>DataSet对象</returns>
		public override DataSet QryDataSet(string sSQL, string sTableName)
		{
			// 如果是事务，则将本连接登记为事务连接
			if(inTransaction)
				oleCmd.Transaction = trans;

			try
			{
				DataSet Ds = new DataSet();
				oleCmd.Parameters.Clear();
				oleCmd.CommandText = sSQL;
				oleCmd.CommandType = CommandType.Text;
				daOle.SelectCommand = oleCmd;
				daOle.MissingSchemaAction = MissingSchemaAction.AddWithKey;
				// The result table takes sTableName instead of the adapter's default name.
				daOle.Fill(Ds,sTableName);
				return Ds;
			}
			catch(OleDbException oleExc)
			{
				RaiseException("执行SQL语句时出错：" + sSQL + "\n<Br>OleDb信息:" + oleExc.Message);
				return null;
			}
		}


		/// <summary>
		/// 根据SQL语句数组得到从数据库中得到相应于该SQL语句的数据集
		/// DataSet对象中的表名从Table0开始，增长到Tablen。
		/// </summary>
		/// <param name="sSQLArray">需要执行的SQL语句数组</param>
		/// <returns>DataSet对象</returns>
		public override DataSet QryDataSet(string[] sSQLArray)
		{
			string sSql="";
			// 如果是事务，则将本连接登记为事务连接
			if(inTransaction)
				oleCmd.Transaction = trans;

			try
			{
				DataSet Ds = new DataSet();
				oleCmd.Parameters.Clear();
                for (int i = 0; i <= sSQLArray.Length - 1; i++)
                {
					if(sSQLArray[i] != null && !sSQLArray[i].Trim().Equals(""))
					{
						sSql = sSQLArray[i];
						oleCmd.CommandText = sSQLArray[i];
						oleCmd.CommandType = CommandType.Text;
						daOle.SelectCommand = oleCmd;
						daOle.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                        // The table name uses the array index, so skipped entries leave gaps:
                        // {"select a", "", "select b"} yields Table0 and Table2.
                        daOle.Fill(Ds, "Table" + i.ToString());
					}
                }
				return Ds;
			}
			catch(OleDbException oleExc)
			{
				// sSql names the statement that failed; tables already filled are discarded
				// because null is returned.
				RaiseException("执行SQL语句时出错：" + sSql + "\n<Br>OleDb信息:" + oleExc.Message);
				return null;
			}
		}

		/// <summary>
		/// 执行带有SQL语句，得到数据集的第一个值
		/// </summary>
		/// <param name="sSQL">需要执行的SQL语句</param>
		/// <returns>object对象</returns>
		public override object QueryScalar(string sSQL)
		{
			// 如果是事务，则将本连接登记为事务连接
			if(inTransaction)
				oleCmd.Transaction = trans;

			try
			{
				oleCmd.Parameters.Clear();
				oleCmd.CommandText = sSQL;
				oleCmd.CommandType = CommandType.Text;
				// Returns the first column of the first row.
				return oleCmd.ExecuteScalar();
			}
			catch(OleDbException oleExc)
			{
				RaiseException("执行SQL语句时出错：" + sSQL + "\n<Br>OleDb信息:" + oleExc.Message);
				return null;
			}
		}

		/// <summary>
		/// 执行一个Sql语句，返回一个DataReader对象
		/// </summary>
		/// <param name="sSQL">需要执行的SQL语句</param>
		/// <returns>DataReader对象</returns>
		public override IDataReader QueryReader(string sSQL)
		{
			// 如果是事务，则将本连接登记为事务连接
			if(inTransaction)
				oleCmd.Transaction = trans;

			try
			{
				oleCmd.Parameters.Clear();
				oleCmd.CommandText = sSQL;
				oleCmd.CommandType = CommandType.Text;
				// The reader is returned open; the caller must close it, as GetSvrDayTime does.
				return oleCmd.ExecuteReader();
			}
			catch(OleDbException oleExc)
			{
				RaiseException("执行SQL语句时出错：" + sSQL + "\n<Br>OleDb信息:" + oleExc.Message);
				return null;
			}
		}

		/// <summary>
		/// 根据存储过程的名称和参数数组执行存储过程
		/// </summary>
		/// <param name="sStoName">存储过程名称</param>
		/// <param name="cmdParams">存储过程参数</param>
		/// <returns>bool对象</returns>
		public override bool ExecSto(string sStoName,DBParameter[] cmdParams)
		{
			if(inTransaction)
				oleCmd.Transaction = trans;

			try
			{
				oleCmd.Parameters.Clear();

				oleCmd.CommandText = sStoName;
				oleCmd.CommandType = CommandType.StoredProcedure;

				if(cmdParams != null)
					PrepareParameter(cmdParams);
	
				oleCmd.ExecuteNonQuery();
				return true;
			}
			catch(OleDbException  oleExc)
			{
				RaiseException("执行存储过程时出错："+sStoName+"\n<Br>OLEDB信息:" + oleExc.Message);
				return false;
			}
		}

		/// <summary>
		/// 根据存储过程的名称和参数数组执行存储过程
		/// </summary>
		/// <param name="sStoName">存储过程名称</param>
		/// <param name="cmdParams">存储过程参数</param>
		/// <returns>IDataReader对象</returns>
		public override IDataReader StoReader(string sStoName,DBParameter[] cmdParams)
		{
			if(inTransaction)
				oleCmd.Transaction = trans;

			try
			{
				oleCmd.Parameters.Clear();

				oleCmd.CommandText = sStoName;
				oleCmd.CommandType = CommandType.StoredProcedure;

				if(cmdParams != null)
					PrepareParameter(cmdParams);

				return oleCmd.ExecuteReader();
			}
			catch(OleDbException oleExc)
			{
				RaiseException("执行存储过程时出错："+sStoName+"\n<Br>OLEDB信息:" + oleExc.Message);
				return null;
			}
		}

		/// <summary>
		/// 根据存储过程的名称和参数数组执行存储过程
		/// </summary>
		/// <param name="sStoName">存储过程名称</param>
		/// <param name="cmdParams">存储过程参数</param>
		/// <returns>DataSet对象</returns>
		public override DataSet StoDataSet(string sStoName, DBParameter[] cmdParams)
		{
			if(inTransaction)
				oleCmd.Transaction = trans;

			try
			{
				DataSet Ds = new DataSet();

				oleCmd.Parameters.Clear();

				oleCmd.CommandText = sStoName;
				oleCmd.CommandType = CommandType.StoredProcedure;

				if(cmdParams != null)
					PrepareParameter(cmdParams);

				daOle.SelectCommand = oleCmd;
				daOle.MissingSchemaAction = MissingSchemaAction.AddWithKey;

				daOle.Fill(Ds);

				return Ds;

			}
			catch(OleDbException oleExc)
			{
				RaiseException("执行存储过程时出错："+sStoName+"\n<Br>OLEDB信息:" + oleExc.Message);
				return null;
			}
		}

		/// <summary>
		/// 根据存储过程的名称和参数数组执行存储过程
		/// </summary>
		/// <param name="sStoName">存储过程名称</param>
		/// <param name="cmdParams">存储过程参数</param>
		/// <returns>输出参数的值</returns>
		public override object[] StoValues(string sStoName, DBParameter[] cmdParams)
		{
			if(inTransaction)
				oleCmd.Transaction = trans;

			try
			{
				oleCmd.Parameters.Clear();

				oleCmd.CommandText = sStoName;
				oleCmd.CommandType = CommandType.StoredProcedure;

				if(cmdParams != null)
					PrepareParameter(cmdParams);

				oleCmd.ExecuteNonQuery();


				// Only parameters marked Output are returned, in the order added; InputOutput and
				// ReturnValue values are not included.
				return OutputParameterValues();
			}
			catch(OleDbException oleExc)
			{
				RaiseException("执行存储过程时出错："+sStoName+"\n<Br>OLE DB信息:" + oleExc.Message);
				return null;
			}
		}
		#endregion

		#region helper functions
		protected override object ExecuteQuery(string storedProcedure,Hashtable parameters, QueryType type)
		{
			// 如果是事务，则将本连接登记为事务连接
			if(inTransaction)
				oleCmd.Transaction = trans;

			object returnValue = null;

			// Collected separately, then copied back so the caller's own Hashtable object ends
			// with the renamed keys.
			Hashtable outPutValues = new Hashtable();

			oleCmd.CommandType = CommandType.StoredProcedure;

			oleCmd.CommandText = storedProcedure;
			oleCmd.Parameters.Clear();
			if(parameters != null)
			{
				foreach(string key in parameters.Keys)
				{
                    // The "0:" prefix marks a key as both input and output; it is stripped before
                    // "@" is added.
                    if (key.StartsWith("0:"))
						oleCmd.Parameters.Add("@"+ key.Substring(2),parameters[key]).Direction=ParameterDirection.InputOutput;
					else
						oleCmd.Parameters.Add("@"+ key,parameters[key]);
				}
			}

			try
			{
				switch (type)
				{
					case QueryType.None:
						returnValue = oleCmd.ExecuteNonQuery();
						break;
					case QueryType.DataReader:
						returnValue = oleCmd.ExecuteReader();
						break;
				}
				if(parameters != null)
				{
					// Strip @ symbol off for cross database code
					foreach(OleDbParameter para in oleCmd.Parameters)
					{
                        if (para.Direction == ParameterDirection.InputOutput | para.Direction == ParameterDirection.Output)
                            outPutValues.Add(para.ParameterName.Replace("@", "0:"), para.Value);
                        else
                            outPutValues.Add(para.ParameterName.Replace("@", ""), para.Value);
					}
					parameters.Clear();
					foreach(DictionaryEntry en in outPutValues)
						parameters[en.Key] = en.Value;

				}
			}
			catch(OleDbException oleExc)
			{
				RaiseException("执行存储过程时出错："+storedProcedure+"\n<Br>OleDB Server信息:" + oleExc.Message);
				return null;
			}
			return returnValue;
		}

		/// <summary>
		/// Converts each DBParameter into an OleDbParameter, mapping direction and type and
		/// converting the value with Convert, so an Int parameter given "42" is sent as 42 and a
		/// null Int value becomes 0.
		/// </summary>
		private void PrepareParameter(DBParameter[] cmdParams)
		{
			// Reset so OutParams lists only this call's output parameters.
			OutParams.Clear();

			OleDbParameter para;
			foreach(DBParameter sqlPara in cmdParams)
			{
				para = new OleDbParameter();
				para.ParameterName = sqlPara.DBParamName;

				// A direction not listed keeps OleDbParameter's default of Input.
				switch(sqlPara.DBParamDirection)
				{
					case DBParameterDirection.Input :
						para.Direction = ParameterDirection.Input;
						break;
					case DBParameterDirection.InputOutput :
						para.Direction = ParameterDirection.InputOutput;
						break;
					case DBParameterDirection.Output :
						para.Direction = ParameterDirection.Output;
						break;
					case DBParameterDirection.ReturnValue :
						para.Direction = ParameterDirection.ReturnValue;
						break;
				}

				switch(sqlPara.DBParamType)
				{
					case DBParameterType.Int:
						para.OleDbType = OleDbType.Integer;
						para.Value= Convert.ToInt32(sqlPara.DBParamValue);
						break;
					case DBParameterType.String:
						para.OleDbType = OleDbType.VarChar;
						para.Value= Convert.ToString(sqlPara.DBParamValue);
						break;
					case DBParameterType.Number:
						para.OleDbType = OleDbType.Decimal;
						para.Value= Convert.ToDecimal(sqlPara.DBParamValue);
						break;
					case DBParameterType.DateTime:
						para.OleDbType = OleDbType.Date;
						para.Value= Convert.ToDateTime(sqlPara.DBParamValue);
						break;
					case DBParameterType.Text:
						para.OleDbType = OleDbType.LongVarChar;
						para.Value= Convert.ToString(sqlPara.DBParamValue);
						break;
					case DBParameterType.Blob:
						para.OleDbType = OleDbType.VarBinary; 
						para.Value= sqlPara.DBParamValue;
						break;
					// Cursor parameters get neither a type nor a value.
					case DBParameterType.Cursor:
						break;
				}
				// Size is set only when positive; otherwise it is left for the provider to infer.
				if(sqlPara.DBParamSize > 0)
					para.Size = sqlPara.DBParamSize;
				oleCmd.Parameters.Add(para);
				// Only pure Output parameters are recorded for OutputParameterValues.
				if(para.Direction == ParameterDirection.Output)
					OutParams.Add(para);

			}
		}

		private object[] OutputParameterValues()
		{
			// The array has one slot per recorded output parameter and is empty when there were
			// none.
			object[] values = new object[OutParams.Count];
			for(int i=0;i<OutParams.Count;i++)
			{
				values[i]= ((OleDbParameter)OutParams[i]).Value;
			}
			return values;
		}
		#endregion

		#region Utilities
		public override string GetSvrDayTime(string sSQL)
		{
			if (sSQL == null)
				sSQL = "select Convert(char(19),getdate(),21)";

			OleDbDataReader ds = (OleDbDataReader)QueryReader(sSQL);
			// Returned unchanged when the query yields no row; GetString needs the first column to
			// be a string.
			string sDayTime = "0000-00-00 00:00:00";
			if(ds.Read())
			{
				sDayTime = ds.GetString(0);
			}
			ds.Close();
			return sDayTime;
		}

		public override string GetPrevSvrDay(string sSQL)
		{
			if (sSQL == null)
				sSQL = "select Convert(char(19),dateadd(month,-1,getdate()),21)";

			// Keeps the first ten characters, the yyyy-mm-dd part; the default query shifts the
			// server date back one month.
			return this.GetSvrDayTime(sSQL).Substring(0, 10);
		}

		public override string GetNextSvrDay(string sSQL)
		{
			if (sSQL == null)
				sSQL = "select Convert(char(19),dateadd(month,1,getdate()),21)";

			// Same as GetPrevSvrDay, but the default query moves one month forward.
			return this.GetSvrDayTime(sSQL).Substring(0, 10);
		}
		#endregion

		private string ChangeQueryString(string str)
		{
			// Replaces each "@" followed by word characters or hyphens with "?", so "@user_id" and
			// "@a-b" each become "?".
			return Regex.Replace(str, "@([\\w\\-]+)", "?");
		}
	
	
	}
}
