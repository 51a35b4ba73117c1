/*
 * Abstract base for database operators, plus a static round-robin pool of them. The static
 * constructor fills the pool once from AppConfig.PooledConnectionCount. Instance hands out slots
 * in turn, and returns a fresh, unpooled operator when pooling is off or when the chosen one is in
 * a transaction. CreateNewDBOperator picks the concrete SQL Server or OLE DB type from
 * AppConfig.DBConnectionType. The virtual helpers derive tables, rows, single values and
 * server-date strings from QryDataSet, QueryReader, StoDataSet, StoValues, ExecuteQuery and the
 * GetSvrDayTime, GetPrevSvrDay and GetNextSvrDay overloads that take a string, which the concrete
 * operators supply.
 */
using System;
using System.Data;
using System.Collections;
namespace DA
{
    /// <summary>
    /// DBOperator 的数据库操作类。编程者可以使用的方法包括:
    /// 查询操作  ExecuteQuery()方法，其中使用参数类型为QueryType.DataSet /QueryType.DataTable /QueryType.DataReader /QueryType.Scalar /QueryType.None 查询
    /// 更新操作  ExecuteNonquery()方法，直接使用SQL语句进行无返回查询
    /// 事务处理  TransExec()方法，使用string型数组对字符串传入,多个SQL语句为一个事务性原子操作
    /// 事务控制  BeginTrans()/CommitTrans()/RollbackTrans()
    /// </summary>
    public abstract partial class DBOperator
    {
        //连接池为单态实例
        private static DBOperator[] ConnectionPool;
        /// <summary>
        /// Index of the last handed-out slot; starts at -1 so the first call uses slot 0. Changed
        /// only under a lock on ConnectionPool, so threads take the slots in turn.
        /// </summary>
        private static int CurrentPosition = -1;
        /// <summary>
        /// Runs once, on the first use of DBOperator, so the pool size is frozen at whatever
        /// AppConfig holds at that moment. Math.Max turns a negative count into an empty array, and
        /// the loop then does not run.
        /// </summary>
        static DBOperator()
        {
            //初始化连接池
            ConnectionPool = new DBOperator[Math.Max(0, AppConfig.PooledConnectionCount)];
            for (int i = 0; i < AppConfig.PooledConnectionCount; i++)
            {
                ConnectionPool[i] = CreateNewDBOperator();
            }
        }

        protected DBOperator()
        {
        }

        public static DBOperator Instance()
        {
            return GetDBOperator();
        }

        private static DBOperator GetDBOperator()
        {
            // A pool size of 0 or less, now or when the pool was built, disables pooling: each call
            // gets a new, unshared operator.
            if (AppConfig.PooledConnectionCount < 1 || ConnectionPool.Length < 1)
                return CreateNewDBOperator();

            // Locking on the array serializes the position update, so concurrent callers never
            // receive the same increment.
            lock (ConnectionPool)
            {
                CurrentPosition++;
                // With 4 slots, successive calls use positions 0, 1, 2, 3, 0, and so on.
                if (CurrentPosition == ConnectionPool.Length)
                    CurrentPosition = 0;

                if (ConnectionPool[CurrentPosition] == null)
                {
                    // A slot filled here is marked Pooled, which the slots filled by the static
                    // constructor are not.
                    ConnectionPool[CurrentPosition] = CreateNewDBOperator();
                    ConnectionPool[CurrentPosition].Pooled = true;
                }

                // The position still advances even when a fresh operator is returned because the
                // pooled one is inside a transaction.
                if (ConnectionPool[CurrentPosition].InTransaction)
                    return CreateNewDBOperator();
                return ConnectionPool[CurrentPosition];
            }
        }

        /// <summary>
        /// Anything other than "SQL SERVER" or "SqlServer", including null, gets the OLE DB operator.
        /// </summary>
        private static DBOperator CreateNewDBOperator()
        {
            switch (AppConfig.DBConnectionType)
            {
                case "SQL SERVER":
                case "SqlServer":
                    return new SqlDBOperator();
                case "ORACLE8I":
                // Oracle and Access both use the OLE DB operator.
                case "ACCESS":
                    return new OleDBOperator();
                default:
                    return new OleDBOperator();
            }
        }

        public virtual bool ExecQry(string sSQL)
        {
            // Null name and value arrays mean the statement has no parameters.
            return ExecQry(sSQL, (string[])null, (object[])null);
        }

        public virtual DataTable QryTable(string sSQL)
        {
            // Only the first table is returned. If the DataSet has no tables, Tables[0] throws
            // IndexOutOfRangeException.
            DataTable dt = new DataTable();
            using (DataSet ds = QryDataSet(sSQL))
            {
                dt = ds.Tables[0];
            }
            return dt;
        }

        public virtual DataTable QryTable(string sSQL, string TableName)
        {
            DataTable dt = new DataTable();
            using (DataSet ds = QryDataSet(sSQL, TableName))
            {
                // The string indexer returns null when no table has that name.
                dt = ds.Tables[TableName];
            }
            return dt;
        }

        public virtual DataRow QryDataRow(string sSQL)
        {
            DataSet ds = QryDataSet(sSQL);
            // Returns null when there are no rows, and otherwise only the first row.
            if (ds.Tables[0].Rows.Count <= 0)
                return null;
            return ds.Tables[0].Rows[0];
        }

        public virtual DataTable QueryTable(string sSQL)
        {
            DataTable dt = new DataTable();
            using (IDataReader dr = QueryReader(sSQL))
            {
                dt = this.ReaderConvTable(dr);
            }
            return dt;
        }

        public virtual DataTable StoTable(string sStoName, DBParameter[] cmdParams)
        {
            DataTable dt = new DataTable();
            using (DataSet ds = StoDataSet(sStoName, cmdParams))
            {
                dt = ds.Tables[0];
            }
            return dt;
        }

        public virtual DataTable StoTable(string sStoName, string sTableName, DBParameter[] cmdParams)
        {
            DataTable dt = new DataTable();
            using (DataSet ds = StoDataSet(sStoName, cmdParams))
            {
                dt = ds.Tables[0];
                // Renames the first table to the requested name; any other tables are dropped.
                dt.TableName = sTableName;
            }
            return dt;
        }

        public virtual object StoValue(string sStoName, DBParameter[] cmdParams)
        {
            object[] objRes = StoValues(sStoName, cmdParams);
            // A null or empty result array gives null.
            if (objRes != null && objRes.Length > 0)
                return objRes[0];
            return null;
        }

        /// <summary>
        /// Returns "" when the query yields no row. A bad index or a failing query becomes a
        /// DBException whose message contains the SQL and the original message.
        /// </summary>
        public virtual string GetFieldValue(string sSQL, int iIndex)
        {
            string str = "";
            try
            {
                using (IDataReader rdr = QueryReader(sSQL))
                {
                    if (rdr.Read())
                        str = rdr[iIndex].ToString();
                }
            }
            catch (Exception exp)
            {
                RaiseException("执行此SQL语句时出错：" + sSQL + "\n:" + exp.Message);
                str = "";
            }
            return str;
        }

        public virtual string GetSvrDay()
        {
            // Keeps the first 10 characters of the server date-time string. A shorter string makes
            // Substring throw ArgumentOutOfRangeException.
            return GetSvrDayTime(null).Substring(0, 10);
        }

        public virtual string GetSvrDayTime()
        {
            return GetSvrDayTime(null);
        }

        public virtual string GetPrevSvrDay()
        {
            return GetPrevSvrDay(null);
        }

        public virtual IDataReader ExecuteDataReader(string command, Hashtable parameters)
        {
            // The cast assumes ExecuteQuery returns a reader for QueryType.DataReader.
            return (IDataReader)this.ExecuteQuery(command, parameters, QueryType.DataReader);
        }

        public virtual int ExecuteNonQuery(string command, Hashtable parameters)
        {
            // Unboxing requires ExecuteQuery to return a boxed int for QueryType.None.
            return (int)this.ExecuteQuery(command, parameters, QueryType.None);
        }

        public virtual string GetNextSvrDay()
        {
            return GetNextSvrDay(null);
        }

        /// <summary>
        /// Builds a table whose columns come from the reader's schema rows, copying AllowDBNull. A
        /// repeated column name is added only once. Values are then copied by name for each row
        /// read.
        /// </summary>
        public System.Data.DataTable ReaderConvTable(IDataReader _reader)
        {
            DataTable schemaTable = _reader.GetSchemaTable();
            DataTable resultTable = new DataTable();
            DataColumn resultCol;
            DataRow resultRow;
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            for (int i = 0; i < schemaTable.Rows.Count; i++)
            {
                resultCol = new DataColumn();
                if (!resultTable.Columns.Contains(schemaTable.Rows[i]["ColumnName"].ToString()))
                {
                    resultCol.ColumnName = schemaTable.Rows[i]["ColumnName"].ToString();
                    resultCol.AllowDBNull = Convert.ToBoolean(schemaTable.Rows[i]["AllowDBNull"]);
                    list.Add(resultCol.ColumnName);
                    resultTable.Columns.Add(resultCol);
                }
            }
            while (_reader.Read())
            {
                resultRow = resultTable.NewRow();
                for (int i = 0; i < list.Count; i++)
                    resultRow[(string)list[i]] = _reader[(string)list[i]];
                resultTable.Rows.Add(resultRow);
            }
            return resultTable;
        }

        //格式化数据成数据库可以处理的串，处理单引号
        public static string ConvStringForDb(string strParam)
        {
            // Doubles each single quote and wraps the result in quotes, so O'Brien becomes
            // 'O''Brien'. Null input throws NullReferenceException.
            return "'" + strParam.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Always throws, so callers never continue past this call.
        /// </summary>
        public void RaiseException(string strMsg)
        {
            throw new DBException(strMsg);
        }

    }
}
