/*
 * Runs Oracle stored procedures through System.Data.OracleClient, with each method opening its own
 * connection from the ConnStr app setting. Each method builds a stored-procedure command in the
 * same way: any output parameters come first, then one input parameter per entry in the caller's
 * Hashtable. The command is then run, either through a data adapter that fills a DataSet or
 * through ExecuteNonQuery. Once the try block is reached, finally clears the caller's Hashtable
 * and the command's parameters and closes the connection. No state is kept between calls. The bool
 * methods turn execution errors into false, while the string methods rethrow them.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.Configuration;
using System.Collections;

namespace DA
{
	/// <summary>
	/// DA 的摘要描述。
	/// </summary>
	public class OraData
	{
		
		public OraData()
		{

		}

		/// <summary>
		/// Fill executes the command and puts the rows it yields into Dataset under the table name
		/// ResultTables. A failure inside Fill returns false instead of throwing.
		/// </summary>
		public bool RunProcedure(string ReturnParameter, OracleType ParamType, ref DataSet Dataset, Hashtable HT, string ProcedureName )
		{

			//ConfigurationSettings: provides access to .Config file for retrieving AppSettings such as connection string
			string connStr = ConfigurationSettings.AppSettings["ConnStr"];

			OracleConnection conn = new OracleConnection(connStr);
			OracleCommand cmd = new OracleCommand(ProcedureName,conn);
			conn.Open();
			cmd.CommandType = CommandType.StoredProcedure;
			IDictionaryEnumerator enumerator = HT.GetEnumerator();

			OracleParameter parameter = cmd.Parameters.Add(new OracleParameter(ReturnParameter, ParamType ));
			parameter.Direction = ParameterDirection.Output;

			while (enumerator.MoveNext())
			{
				// Hashtable enumeration order is not defined, so each key string must match a
				// parameter name of the procedure. Each value's Oracle type is inferred from its
				// .NET type.
				cmd.Parameters.Add(new OracleParameter(enumerator.Key.ToString(),enumerator.Value));

			}

			OracleDataAdapter myDataAdapter = new OracleDataAdapter(cmd);
		try
		{
			myDataAdapter.Fill(Dataset,"ResultTables");
			
			return true;
		}
		
			catch
		{
			return false;
		}
		finally
		{
			// This empties the caller's Hashtable even after a failure, so the caller must
			// repopulate it before every call.
			HT.Clear();
			cmd.Parameters.Clear();
			conn.Close();
		}
		}


		/// <summary>
		/// Works like RunProcedure but also declares a Number output parameter named by
		/// ReturnParamValue. After Fill, that parameter's value is returned as text, and any error
		/// reaches the caller.
		/// </summary>
		public string RunProcedureWithReturn(string ReturnParameter, OracleType ParamType, ref DataSet Dataset, Hashtable HT, string ProcedureName, string ReturnParamValue)
		{
			//ConfigurationSettings: provides access to .Config file for retrieving AppSettings such as connection string
			string connStr = ConfigurationSettings.AppSettings["ConnStr"];

			OracleConnection conn = new OracleConnection(connStr);
			OracleCommand cmd = new OracleCommand(ProcedureName,conn);
			conn.Open();
			cmd.CommandType = CommandType.StoredProcedure;
			IDictionaryEnumerator enumerator = HT.GetEnumerator();

			OracleParameter parameter = cmd.Parameters.Add(new OracleParameter(ReturnParameter, ParamType ));
			parameter.Direction = ParameterDirection.Output;

			OracleParameter parameter1 = cmd.Parameters.Add(new OracleParameter(ReturnParamValue, OracleType.Number ));
			parameter1.Direction = ParameterDirection.Output;
			parameter1.Size = 30; 

			while (enumerator.MoveNext())
			{
				cmd.Parameters.Add(new OracleParameter(enumerator.Key.ToString(),enumerator.Value));

			}

			OracleDataAdapter myDataAdapter = new OracleDataAdapter(cmd);
			try
			{
				myDataAdapter.Fill(Dataset,"ResultTables");
			
				// The parameter is looked up by the name passed in, so ReturnParamValue must match
				// the procedure's output parameter name.
				return cmd.Parameters[ReturnParamValue].Value.ToString();
			}
		
			catch
			{
				// The original error is passed on to the caller when Fill fails.
				throw;
			}
			finally
			{
				HT.Clear();
				cmd.Parameters.Clear();
				conn.Close();
			}
		}

		/// <summary>
		/// Runs the procedure without reading rows and returns the ReturnParameter output value
		/// converted to a string.
		/// </summary>
		public string RunProcedureNoRecord(string ReturnParameter, OracleType ParamType, Hashtable HT, string ProcedureName)
		{
//ConfigurationSettings: provides access to .Config file for retrieving AppSettings such as connection string
			string connStr = ConfigurationSettings.AppSettings["ConnStr"];

			OracleConnection conn = new OracleConnection(connStr);
			OracleCommand cmd = new OracleCommand(ProcedureName,conn);
			conn.Open();
			cmd.CommandType = CommandType.StoredProcedure;
			IDictionaryEnumerator enumerator = HT.GetEnumerator();

			OracleParameter parameter = cmd.Parameters.Add(new OracleParameter(ReturnParameter, ParamType ));
			parameter.Direction = ParameterDirection.Output;
			// Size must be set so that variable-length output types, such as strings, have room
			// for up to 30 characters.
			parameter.Size = 30; 

			while (enumerator.MoveNext())
			{
				cmd.Parameters.Add(new OracleParameter(enumerator.Key.ToString(),enumerator.Value));

			}

		try
			{
				cmd.ExecuteNonQuery();

				return cmd.Parameters[ReturnParameter].Value.ToString();
			}
		
					catch
		{
			// The original error is passed on to the caller when the procedure fails.
			throw;
		}
		finally
		{
			HT.Clear();
			cmd.Parameters.Clear();
			conn.Close();
		}
		}

		/// <summary>
		/// Passes only the Hashtable inputs and returns no output value. The result is true when
		/// ExecuteNonQuery succeeds and false if it throws.
		/// </summary>
		public bool RunProcedureNoReturn( Hashtable HT, string ProcedureName )
		{

			//ConfigurationSettings: provides access to .Config file for retrieving AppSettings such as connection string
			string connStr = ConfigurationSettings.AppSettings["ConnStr"];

			OracleConnection conn = new OracleConnection(connStr);
			OracleCommand cmd = new OracleCommand(ProcedureName,conn);
			conn.Open();
			cmd.CommandType = CommandType.StoredProcedure;
			IDictionaryEnumerator enumerator = HT.GetEnumerator();
			while (enumerator.MoveNext())
			{
				cmd.Parameters.Add(new OracleParameter(enumerator.Key.ToString(),enumerator.Value));

			}
		    try
			{
				cmd.ExecuteNonQuery();

				return true;
			}
		
			catch
			{
				return false;
			}
			finally
			{
				HT.Clear();
				cmd.Parameters.Clear();
				conn.Close();
			}
		}
	}
}
