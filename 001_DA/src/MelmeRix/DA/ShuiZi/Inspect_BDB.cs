/*
 * Runs inspection-entry queries on the inherited adapter and connection. Lookups by table name and
 * by ID code go through named commands. Two methods send a caller-built SQL string as the @sql
 * parameter of the sqlText command: Update returns an affected-row count, and sqlText returns an
 * open reader. The DataSet lookup closes its connection before returning. The reader methods leave
 * the connection open until the caller closes the reader.
 */
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.BLL;

namespace MelmeRix.DA.ShuiZi
{
	/// <summary>
	/// Summary description for Inspect_BDB.
	/// </summary>
	public class Inspect_BDB:ShuiZiDABase
	{
		public Inspect_BDB()
		{
		}

		public int Update(string sql)
		{
			// The caller's text is bound as VarChar(8000), so text longer than 8000 characters is
			// cut at that length before it reaches the command.
			commandAdp.UpdateCommand = GetCommand("sqlText");
			SqlParameter param_sql = new SqlParameter("@sql",SqlDbType.VarChar,8000);
			param_sql.Value = sql;
			commandAdp.UpdateCommand.Parameters.Add( param_sql );
			con.Open();
			// The result is the affected-row count reported for the command, or -1 when it reports
			// none.
			int result= commandAdp.UpdateCommand.ExecuteNonQuery();
			con.Close();
			return result;
		}


		/// <summary>
		/// 通过数据库表名查询巡检录入表
		/// </summary>
		/// <param name="tablename"></param>
		/// <returns>DataSet</returns>
		public DataSet selectByTablename(string tablename)
		{
			// The parameter is added after the connection is opened, which is allowed because
			// nothing runs until the execute call. Fill then returns the rows in result.Tables[0].
			commandAdp.SelectCommand = GetCommand("Inspect_BSelectByTablename");
			con.Open();
            SqlParameter param_Itabb = new SqlParameter("@tablename",SqlDbType.VarChar,50);
			param_Itabb.Value = tablename;
            commandAdp.SelectCommand.Parameters.Add(param_Itabb);
			commandAdp.SelectCommand.ExecuteNonQuery();
			DataSet result= new DataSet();
			commandAdp.Fill(result);
			con.Close();
			return result;
		}

		/// <summary>
		/// 通过ID_Code查询巡检录入表
		/// </summary>
		/// <param name="idcode"></param>
		/// <returns>SqlDataReader</returns>
		public SqlDataReader selectByIDCode(string idcode)
		{
			commandAdp.SelectCommand = GetCommand("Inspect_BSelectByIDCode");
			SqlParameter param_Itabb = new SqlParameter("@idcode",SqlDbType.VarChar,50);
			param_Itabb.Value = idcode;
			commandAdp.SelectCommand.Parameters.Add(param_Itabb);
			con.Open();
			// The connection stays open until the caller closes this reader.
			SqlDataReader result = commandAdp.SelectCommand.ExecuteReader( CommandBehavior.CloseConnection);
			return result;
		}

		public SqlDataReader sqlText(string sql)
		{
			// Binds the same @sql parameter as Update, but returns the rows as a reader whose
			// close also closes the connection.
			commandAdp.SelectCommand = GetCommand("sqlText");
			SqlParameter param_sql = new SqlParameter("@sql",SqlDbType.VarChar,8000);
			param_sql.Value = sql;
			commandAdp.SelectCommand.Parameters.Add( param_sql );
			con.Open();
			SqlDataReader result = commandAdp.SelectCommand.ExecuteReader( CommandBehavior.CloseConnection);
			return result;
		}
	}
}
