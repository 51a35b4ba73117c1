/*
 * Two static string helpers: one doubles each single quote so the text can sit inside a SQL string
 * literal, and the other drops every character whose code is below 16.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Text;

namespace DA
{
	/// <summary>
	/// Summary description for StringUtil.
	/// </summary>
	public class StringUtil
	{
		public StringUtil()
		{
		}
		#region 转换
		/// <summary>
		/// 把特定的符号'转化成''
		/// </summary>
		/// <param name="stringReceive">需要转换的字符串</param>
		/// <returns>符合数据库存储字符串</returns>
		public static string stringConvert(string stringReceive)
		{
			int i=0;
			string stringToDB ="";
			for (i=0; i<stringReceive.Length;i++)
			{
				// Works one character at a time as a one-character string, so O'Neil becomes
				// O''Neil; a null input throws on Length.
				if (!stringReceive.Substring(i,1).Equals("'"))				
					stringToDB += stringReceive.Substring(i,1);
				else
					stringToDB += "''";
			}
			return stringToDB;
		}
		#endregion 

		#region 字符串处理相关
		#region 删除不可见字符
		/// <summary>
		/// 从字符串中去除回车，换行等不可见字符
		/// </summary>
		/// <param name="sourceString">需要处理的表达式</param>
		/// <returns>已处理的表达式</returns>
		public static string DeleteUnVisibleChar(string sourceString)
		{
			System.Text.StringBuilder sbString = new System.Text.StringBuilder(131);
			for(int i=0; i<sourceString.Length; i++) 
			{
				int Unicode = sourceString[i];
				// Only codes 0 to 15 are dropped, which covers tab, line feed and carriage return
				// but keeps codes 16 to 31 and the space.
				if(Unicode >= 16)
					sbString.Append(sourceString[i].ToString());
			}
			return sbString.ToString();
		}
		#endregion  
		
		#endregion 
	}
}
