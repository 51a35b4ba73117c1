using System;
using System.Data.SqlClient;

namespace DA
{
	/// <summary>
	/// The connection and adapter that every Cashier2006DA method runs on; the connection string
	/// comes from the DA configuration (AppConfig) unless one is given.
	/// </summary>
	public partial class Cashier2006DA : IDisposable
	{
		private SqlConnection con;
		private SqlDataAdapter commandAdp;

		public Cashier2006DA() : this(AppConfig.DBConnectionString)
		{
		}

		public Cashier2006DA(string sConnection)
		{
			con = new SqlConnection(sConnection);
			commandAdp = new SqlDataAdapter();
		}

		public void Dispose()
		{
			commandAdp.Dispose();
			con.Dispose();
		}
	}
}
