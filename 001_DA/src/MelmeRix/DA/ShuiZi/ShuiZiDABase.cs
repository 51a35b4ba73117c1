using System;
using System.Data;
using System.Data.SqlClient;
using MelmeRix.Common.BLL;

namespace MelmeRix.DA.ShuiZi
{
	/// <summary>
	/// Base of the ShuiZi data classes: one connection, one adapter whose commands the methods set,
	/// and a new stored-procedure command on that connection for each call.
	/// </summary>
	public class ShuiZiDABase
	{
		protected SqlConnection con;
		protected SqlDataAdapter commandAdp;

		public ShuiZiDABase()
		{
			con = new SqlConnection(ShuiZiConfig.ConnectionString);
			commandAdp = new SqlDataAdapter();
		}

		protected SqlCommand GetCommand(string procedureName)
		{
			SqlCommand command = new SqlCommand(procedureName, con);
			command.CommandType = CommandType.StoredProcedure;
			return command;
		}
	}
}
