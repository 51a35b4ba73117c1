using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace SQLServerDAL
{
	/// <summary>
	/// The text, type and parameters of one command for SqlHelper.ExecFill and SqlHelper.ExecAddU.
	/// </summary>
	public class SqlManager : IEnumerable
	{
		private ArrayList parameters = new ArrayList();
		public string CommonText;
		public CommandType Commondtype;

		public SqlManager(string commonText, CommandType commondtype)
		{
			CommonText = commonText;
			Commondtype = commondtype;
		}

		public void Add(SqlParameter parameter)
		{
			parameters.Add(parameter);
		}

		public IEnumerator GetEnumerator()
		{
			return parameters.GetEnumerator();
		}
	}
}
