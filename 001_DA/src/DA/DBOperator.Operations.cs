using System.Data;
using System.Collections;

namespace DA
{
	public interface IEntityDAO
	{
		void InitEntity();

		void InsertEntity();

		void UpdateEntity();

		void DeleteEntity();

		void FillEntity();
	}

    public enum QuerySource : byte
    {
        Default = 1,
        Debug
    }

    public enum QueryType : byte
    {
        /// <summary>
        /// No query output, ie. only execution
        /// </summary>
        None = 1,        
        /// <summary>
        /// For queries that just output single value
        /// </summary>
        Scalar,
        /// <summary>
        /// Output result XML stream.
        /// </summary>
        XmlReader,
        /// <summary>
        /// Output result data stream.
        /// </summary>
        DataReader
    }

	/// <summary>
	/// An abstract base class for a DBOperator. A subclass of the DBOperator can
	/// only be instantiated through a factory class that is a concretion of 
	/// DBOperatorFactory class.	
	/// 
	/// A DBOperator subclass can do the database operations through the following methods:
	/// 
	/// 1. perform an immediate insert, delete, update via methods ExecQry;
	/// 2. retrieve data result set from the database via methods QryDataSet, QryDataReader
	/// and QueryScalar;
	/// 3. run a batch of transaction operation via methods TransExec and QryDataSet(array)
	/// </summary>
	public abstract partial class DBOperator
	{
		/// <summary>
		/// Filled by each subclass's parameter setup and read back by StoValues, so it holds the
		/// values of the last call only.
		/// </summary>
		protected ArrayList OutParams = new ArrayList();

		#region 抽象方法
        public abstract ConnectionState State { get; }
        public abstract IDbCommand Command { get; }
		public abstract IDbConnection Connection{ get; }
		public abstract IDbTransaction Transaction{ get; }
		public abstract bool InTransaction { get; }
		/// <summary>
		/// Pooling is set by the pool itself, which is why this property is write-only.
		/// </summary>
		public abstract bool Pooled {set; }

		public abstract void Open();
		public abstract void Close();
		public abstract void BeginTrans();
		public abstract void CommitTrans();
		public abstract void RollbackTrans();

		/// <summary>
		/// Runs a SQL query in a string to the database in an immediate mode and returns true or false.
		/// </summary>
		/// <param name="sSQL">SQL query string</param>
		/// <returns></returns>
		public abstract bool ExecQry(string sSQL, string[] strParams, object[]  strValues);
		public abstract bool ExecQry(string sSQL, string strParam, object objValue) ;
		public abstract bool ExecQry(string sSQL, DBParameter[] cmdParams);
		public abstract bool ExecQry(string sSQL, IDbTransaction DbTrans);
		public abstract bool TransExec(string[] sSQLArray);
		public abstract DataSet QryDataSet(string sSQL);
		public abstract DataSet QryDataSet(string sSQL, string sTableName);
		public abstract DataSet QryDataSet(string[] sSQLArray);
		public abstract object QueryScalar(string sSQL);
		public abstract IDataReader QueryReader(string sSQL);

		public abstract bool ExecSto(string sStoName, DBParameter[] cmdParams);
		public abstract IDataReader StoReader(string sStoName, DBParameter[] cmdParams);
		public abstract DataSet StoDataSet(string sStoName, DBParameter[] cmdParams);
		public abstract object[] StoValues(string sStoName, DBParameter[] cmdParams);

		/// <summary>
		/// Execute a stored procedure, the parameter set can includes input, output parameter.
		/// </summary>
		/// <param name="storedProcedure"></param>
		/// <param name="parameters"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		protected abstract object ExecuteQuery(string storedProcedure, Hashtable parameters, QueryType type);
		
		#region Codegen相关
		/// <summary>
		/// 返回数据库服务器的当前系统日期
		/// </summary>
		/// <param name="sSQL">获取日期字符串的SQL语句，如果为空则使用缺省SQL语句</param>
		/// <returns>返回符合条件的系统日期,返回的日期格式为yyyy-mm-dd hh:mm:ss</returns>
		public abstract string GetSvrDayTime(string sSQL);

		/// <summary>
		/// 返回数据库服务器的当前系统日期的下个月的日期
		/// </summary>
		/// <param name="sSQL">获取日期字符串的SQL语句，如果为空则使用缺省SQL语句</param>
		/// <returns>返回符合条件的下个月的系统日期,返回的日期格式为yyyy-mm-dd</returns>
		public abstract string GetNextSvrDay(string sSQL);

		/// <summary>
		/// 返回数据库服务器的当前系统日期的上个月的日期
		/// </summary>
		/// <param name="sSQL">获取日期字符串的SQL语句，如果为空则使用缺省SQL语句</param>
		/// <returns>返回符合条件的上个月的系统日期,返回的日期格式为yyyy-mm-dd</returns>
		public abstract string GetPrevSvrDay(string sSQL);
		#endregion

		#endregion 
	}
}
