/*
 * Gives callers a facade over a single DBOperator. Each constructor first writes the global
 * AppConfig, then takes an operator from DBOperator.Instance and opens it. Most methods forward
 * unchanged to that operator. The ExecSp* methods pass a Hashtable of parameters to
 * ExecuteNonQuery or ExecuteDataReader and then read results back out of the same Hashtable,
 * treating "0:Flag" as the success flag and keys that start with "0:" as outputs. Dispose closes
 * the operator, which with pooling on can be the same object other DBCommand instances hold.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
namespace DA
{
	/// <summary>
	///DBCommand 类的摘要说明。小型开发项目可以直接调用的数据库封装类。
	///但是建议您进行二次开发，重新设计和优化一次自己项目的数据访问层。
	/// </summary>
	public class DBCommand
	{
        /// <summary>
        /// Because Instance hands out pool slots round-robin, this operator can be shared with
        /// other DBCommand objects.
        /// </summary>
        protected DBOperator dbOperator = null;

        /// <summary>
        /// SetAppConfig must come before DBOperator.Instance, because touching DBOperator runs its
        /// static constructor, which sizes the pool from AppConfig.PooledConnectionCount only once.
        /// Later SetAppConfig calls change the connection type for new operators but never resize
        /// the pool.
        /// </summary>
        public DBCommand()
		{
            //创建实际的数据库操作对象
            IAppConfigSetter appConfig = new AppConfigSetter();
            AppConfig.SetAppConfig(appConfig);
            this.dbOperator=DBOperator.Instance();   
            this.dbOperator.Open();
		}
        /// <summary>
        /// If this is the first use of DBOperator, the pool gets 4 slots. A type other than "SQL
        /// SERVER" or "SqlServer" gives an OLE DB operator.
        /// </summary>
        public DBCommand(string sConnection,string sDbType)
        {
            AppConfig.SetAppConfig(sConnection, sDbType);
            this.dbOperator=DBOperator.Instance(); 
            this.dbOperator.Open();
        }

        public bool ExecQry(string sSQL)
        {
            return dbOperator.ExecQry(sSQL);
        }

        public bool ExecQry(string sSQL,string[] sParams,object[] sValues)
        {
            return dbOperator.ExecQry(sSQL,sParams,sValues);
        }

        public bool ExecQry(string sSQL,string strParam,object objValue)
        {
            return dbOperator.ExecQry(sSQL,strParam,objValue);
        }

        public bool TransExec(string[] sSQLArray)
        {
            return dbOperator.TransExec(sSQLArray);
        }

        public DataSet QryDataSet(string sSQL)
        {
            return dbOperator.QryDataSet(sSQL);
        }

        public DataSet QryDataSet(string sSQL,string sTableName)
        {
            return dbOperator.QryDataSet(sSQL,sTableName);
        }

        public DataSet QryDataSet(string[] sSQLArray)
        {
            return dbOperator.QryDataSet(sSQLArray);
        }

        public DataTable QryTable(string sSQL)
        {
            return dbOperator.QryTable(sSQL);
        }

        public DataTable QryTable(string sSQL,string TableName)
        {
            return dbOperator.QryTable(sSQL,TableName);
        }

        public DataRow QryDataRow(string sSQL)
        {
            return dbOperator.QryDataRow(sSQL);
        }

        public DataTable QueryTable(string sSQL)
        {
            return dbOperator.QueryTable(sSQL);
        }

        public IDataReader QueryReader(string sSQL)
        {
            return dbOperator.QueryReader(sSQL);
        }

        public object QueryScalar(string sSQL)
        {
            return dbOperator.QueryScalar(sSQL);
        }

        public bool ExecSto(string sStoName,DBParameter[] cmdParams)
        {
            return dbOperator.ExecSto(sStoName,cmdParams);
        }

        public IDataReader StoReader(string sStoName,DBParameter[] cmdParams)
        {
            return dbOperator.StoReader(sStoName,cmdParams);
        }

        public DataTable StoTable(string sStoName,DBParameter[] cmdParams)
        {
            return dbOperator.StoTable(sStoName,cmdParams);
        }
        
        public DataTable StoTable(string sStoName,string sTableName,DBParameter[] cmdParams)
        {
            return dbOperator.StoTable(sStoName,sTableName,cmdParams);
        }

        public DataSet StoDataSet(string sStoName,DBParameter[] cmdParams)
        {
            return dbOperator.StoDataSet(sStoName,cmdParams);
        }

        public object StoValue(string sStoName,DBParameter[] cmdParams)
        {
            return dbOperator.StoValue(sStoName,cmdParams);
        }

        public object[] StoValues(string sStoName,DBParameter[] cmdParams)
        {
            return dbOperator.StoValues(sStoName,cmdParams);
        }
        
        public string GetFieldValue(string sSQL,int iIndex)
        {
            return dbOperator.GetFieldValue(sSQL,iIndex);
        }

        /// <summary>
        /// After the call, "0:Flag" is read back from the same Hashtable. A missing value makes
        /// Int32.Parse throw, and a non-string value fails the cast. Success means the flag parses
        /// to exactly 1: "1" gives true, while "0" or "2" give false.
        /// </summary>
        public void ExecSpNonRec(Hashtable commandParams, string StoredProcedure, out bool IsSuccess)
        {
            try
            {
                this.dbOperator.ExecuteNonQuery(StoredProcedure, commandParams);

                string Flag = (string)commandParams["0:Flag"];

                if (Int32.Parse(Flag) == 1)
                    IsSuccess = true;
                else
                    IsSuccess = false;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ExecSpNone(Hashtable commandParams, string StoredProcedure)
        {
            try
            {
                this.dbOperator.ExecuteNonQuery(StoredProcedure, commandParams);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// outValue is created before the call, so it holds an empty table whenever the flag is not
        /// 1.
        /// </summary>
        public void ExecSpReturn(Hashtable commandParams, string StoredProcedure, out bool IsSuccess, out Hashtable outValue)
        {
            try
            {
                outValue = new Hashtable();
                this.dbOperator.ExecuteNonQuery(StoredProcedure, commandParams);

                string Flag = (string)commandParams["0:Flag"];

                if (Int32.Parse(Flag) == 1)
                    IsSuccess = true;
                else
                {
                    IsSuccess = false;
                    return;
                }

                //枚举所有参数，输出到out参数
                IDictionaryEnumerator en = commandParams.GetEnumerator();
                while (en.MoveNext())
                    if (en.Key.ToString().StartsWith("0:"))
                        outValue.Add(en.Key.ToString(), en.Value);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the result table by hand from a SqlDataReader. Columns come from the reader's
        /// field names and hold untyped values, and each value is stored as its ToString text, so
        /// DBNull becomes "". IsSuccess is false when there are no rows, and dtRes is then left
        /// with no columns. The finally block closes the reader in every case.
        /// </summary>
        public void ExecSpRecord(Hashtable commandParams, string StoredProcedure, out bool IsSuccess,
		out System.Data.DataTable dtRes)
		{
            System.Data.SqlClient.SqlDataReader dr = null;

            int i = 0;
            dtRes = new System.Data.DataTable();

            try
            {
                // The cast fails for any operator that is not SQL Server based.
                dr = (SqlDataReader)this.dbOperator.ExecuteDataReader(StoredProcedure, commandParams);
                if (dr.HasRows)
                {
                    IsSuccess = true;
                    while (dr.Read())
                    {
                        DataRow d = dtRes.NewRow();
                        for (int j = 0; j < dr.FieldCount; j++)
                        {
                            // Columns are added only while reading the first row. For 3 rows of 2
                            // fields, two columns are created at i == 0 and reused for rows 2 and
                            // 3.
                            if (i == 0)
                            {
                                DataColumn dc = new System.Data.DataColumn(dr.GetName(j));
                                dc.ColumnName = dr.GetName(j).ToString();
                                dtRes.Columns.Add(dc);
                            }
                            d[j] = dr[j].ToString();
                        }
                        dtRes.Rows.Add(d);
                        i++;
                    }
                }
                else
                {
                    IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }
		}

        public void ExecSpRecord(string StoredProcedure, out bool IsSuccess,
        out System.Data.DataTable dtRes)
        {
            // An empty table stands for a procedure that takes no parameters.
            Hashtable commandParams = new Hashtable();
            ExecSpRecord(commandParams, StoredProcedure, out IsSuccess, out dtRes);
        }

        public string GetSvrDay()
		{
			return dbOperator.GetSvrDay();
		}

		public string GetSvrDayTime()
		{
			return dbOperator.GetSvrDayTime();
		}

		public string GetSvrDayTime(string sSQL)
		{
			return dbOperator.GetSvrDayTime(sSQL);
		}

		public string GetPrevSvrDay()
		{
			return dbOperator.GetPrevSvrDay();
		}

		public string GetPrevSvrDay(string sSQL)
		{
			return dbOperator.GetPrevSvrDay(sSQL);
		}
		public string GetNextSvrDay()
		{
			return dbOperator.GetNextSvrDay();
		}

		public string GetNextSvrDay(string sSQL)
		{
			return dbOperator.GetNextSvrDay(sSQL);
		}
        /// <summary>
        /// Closing the operator also affects any other DBCommand that received the same pooled
        /// instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Dispose(false) does nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                dbOperator.Close();
            }
        }
    }
}
