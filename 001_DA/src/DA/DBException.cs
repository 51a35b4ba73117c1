/*
 * Exception type that the data-access code throws for configuration and SQL execution errors.
 */
using System;

namespace DA
{
	/// <summary>
	///DBException 类的摘萘说明。
	/// </summary>
	public class DBException:Exception
	{
        public DBException()
        {
        }
        public DBException(string strMsg):base(strMsg)
        {
        }
	}
}
