/*
 * Static helpers that treat a string as a list of tokens joined by a separator: find a token's
 * position, replace, remove or add a token, or take the first, second or remaining part. The list
 * methods append a separator so the last token ends like the others, walk tokens with IndexOf, and
 * move past one character each step, so the separator works as a single character. Other helpers
 * escape quotes and test membership in an array or list.
 */
using System;
using System.Collections;

namespace My.StringUtil
{
	public class StringFunc
	{
		public StringFunc()
		{
		}


		/// <summary>
		/// 根据一个字符串的指定分割字符，返回指定子字符串在其中的序号（不区分大小写）
		/// </summary>
		/// <param name="sSourceStr">需要查找的字符串</param>
		/// <param name="sStr">需要查找的子字符串</param>
		/// <param name="sCompart">指定的分割字符</param>
		/// <returns>返回子字符串的序号，如果不存在则返回-1</returns>
		public static int IndexOfStr(string sSourceStr,string sStr,string sCompart)
		{
			string sTemporary = "";
			int iTemporary = -1;
			bool flag = false;
			// Together with the uppercased search text, this makes the match case-insensitive, and
			// the trims let spaces around tokens be ignored.
			sTemporary = sSourceStr.ToUpper().Trim() + sCompart;
			if(sTemporary != sCompart)
			{
				// The guard needs a separator past position 0, so an empty token ends the walk and
				// "A,,B" never reaches B. Example: source "a, B ,c", search "b", separator ",":
				// token A counts as 0, then "B " trimmed matches and 1 is returned.
				while(sTemporary.IndexOf(sCompart, 0) > 0)
				{
					iTemporary = iTemporary + 1;
					if(sStr.ToUpper().Trim() == sTemporary.Substring(0,sTemporary.IndexOf(sCompart, 0)).Trim())
					{
						flag = true;
						break; 
					}
					else
					{flag = false;}
					sTemporary = sTemporary.Substring(sTemporary.IndexOf(sCompart, 0) + 1, sTemporary.Length - sTemporary.IndexOf(sCompart, 0) - 1).Trim() ;

				}
			}
			// A walk that ends without a match resets the counter, so any miss, an empty source
			// included, returns -1.
			if(flag == false)
				iTemporary = -1;
			return iTemporary;
		}


		/// <summary>
		/// 根据一个字符串的指定分割字符，用替换字符替换其中的指定子字符串
		/// </summary>
		/// <param name="sSourceStr">需要处理的字符串</param>
		/// <param name="sReplaced">被替换的子字符串</param>
		/// <param name="sReplace">替换字符</param>
		/// <param name="sCompart">指定的分割字符</param>
		/// <returns>返回替换后的字符串</returns>
		public static string  StrCompartReplace(string sSourceStr,string sReplaced,string sReplace,string sCompart)
		{
			string sTemporary = "";
			string sTemporary1 = "";
			sTemporary = sSourceStr + sCompart;
			if(sTemporary != sCompart)
			{
				if(sTemporary.IndexOf(sCompart, 0) > 0)
				{
					while( sTemporary.IndexOf(sCompart, 0) > 0)
					{					
						// Tokens are compared exactly, with no case folding or trimming; "a,b,a"
						// with "a" replaced by "x" builds "x,b,x," and the trailing separator is
						// cut off below.
						if(sReplaced == sTemporary.Substring(0,sTemporary.IndexOf(sCompart, 0))) 
						
							sTemporary1 = sTemporary1 + sReplace + sCompart;
						
						else 							
				
							sTemporary1 = sTemporary1 + sTemporary.Substring(0,sTemporary.IndexOf(sCompart, 0)) + sCompart;
						sTemporary =  sTemporary.Substring(sTemporary.IndexOf(sCompart, 0) + 1, sTemporary.Length - sTemporary.IndexOf(sCompart, 0) - 1);

					}
				}
				if (sTemporary1.Length > 0)
					sTemporary1 =  sTemporary1.Substring(0,sTemporary1.Length - 1);
			}
			return sTemporary1;
		}


		/// <summary>
		/// 根据一个字符串的指定分割字符分离指定的子字符串
		/// </summary>
		/// <param name="sSource">需要截取的字符串</param>
		/// <param name="sDivided">需要分离的字符子串</param>
		/// <param name="sCompart">指定的分割字符</param>
		/// <returns>返回分离了指定字符子串后的字符串</returns>
		public static string StrCompartDivide(string sSource,string sDivided,string sCompart)
		{
			string sTemporary = "";
			string sTemporary1 = "";
			sTemporary = sSource + sCompart;
			if(sTemporary != sCompart)
			{
				if(sTemporary.IndexOf(sCompart, 0) > 0)
				{
					while( sTemporary.IndexOf(sCompart, 0) > 0)
					{					
						// Every token unequal to sDivided is kept, so all copies go: "a,b,a"
						// without "a" gives "b". An empty token, as in "a,,b", ends the walk and
						// drops the rest.
						if(sDivided != sTemporary.Substring(0,sTemporary.IndexOf(sCompart, 0))) 
						
							sTemporary1 = sTemporary1+sTemporary.Substring(0,sTemporary.IndexOf(sCompart, 0)) + sCompart;
										
						sTemporary =  sTemporary.Substring(sTemporary.IndexOf(sCompart, 0) + 1, sTemporary.Length - sTemporary.IndexOf(sCompart, 0) - 1);

					}
				}
				if (sTemporary1.Length > 0)
					sTemporary1 =  sTemporary1.Substring(0,sTemporary1.Length - 1);
			}
			return sTemporary1;
		}

		/// <summary>
		/// 根据一个字符串的指定分割字符分离左边的子字符串,按第一个分割字符进行字符分离
		/// </summary>
		/// <param name="sSource">需要分离的字符串</param>
		/// <param name="sCompart">指定的分割字符</param>
		/// <returns>返回分离了指定字符子串后的字符串</returns>
		public static string StrCompartLeftDivide(string sSource,string sCompart)
		{
			string sTemporary = "";
			string sTemporary1 = "";
			sTemporary = sSource ;
			// Gives everything after the first separator, so "a,b,c" yields "b,c"; with no
			// separator the source comes back whole.
			if(sTemporary.IndexOf(sCompart, 0) < 0)
			
				sTemporary1 = sSource;
							
			else

				sTemporary1 =  sTemporary.Substring(sTemporary.IndexOf(sCompart, 0) + 1, sTemporary.Length - sTemporary.IndexOf(sCompart, 0) - 1);
				
			return sTemporary1;
		}


		/// <summary>
		/// 根据一个字符串的指定分割字符分离子字符，如果子字符串不存在则增加子字符
		/// </summary>
		/// <param name="sSource">需要截取的字符串</param>
		/// <param name="sAdd">需要添加的字符子串</param>
		/// <param name="sCompart">指定的分割字符</param>
		/// <returns>返回增加了指定字符子串后的字符串</returns>
		public static string  strCompartDistAdd(string sSource,string sAdd,string sCompart)
		{
			string sTemporary = "";
			string sTemporary1 = "";
			bool flag = false;
			sTemporary = sSource + sCompart;
			// The source is the default result, so a found token leaves it unchanged: "a,b" with
			// "b" stays "a,b", while "c" gives "a,b,c".
			sTemporary1 = sSource.Length > 0 ? sSource : sAdd;
			if(sTemporary != sCompart)
			{
				// A source that begins with the separator fails this check and is returned without
				// the addition.
				if(sTemporary.IndexOf(sCompart, 0) > 0)
				{
					while( sTemporary.IndexOf(sCompart, 0) > 0)
					{							
						if(sAdd == sTemporary.Substring(0,sTemporary.IndexOf(sCompart, 0))) 
						{
							flag = true ;
						    break ;
						}					
						sTemporary =  sTemporary.Substring(sTemporary.IndexOf(sCompart, 0) + 1, sTemporary.Length - sTemporary.IndexOf(sCompart, 0) - 1);

					}
					// When the source is empty, the loop guard above is not passed, so an empty
					// source yields sAdd alone.
					if(flag == false)
					
						sTemporary1 = sSource + sCompart + sAdd ;
					
				}
			}
			return sTemporary1;
		}

		/// <summary>
		/// 根据一个字符串的指定分割字符取第一个子字符串
		/// </summary>
		/// <param name="sSource">需要分离的字符串</param>
		/// <param name="sCompart">指定的分割字符</param>
		/// <returns>返回字符串的第一个子串</returns>
		public static string strCompartFirst(string sSource,string sCompart)
		{
			string sTemporary = "";
			string sTemporary1 = "";
			sTemporary = sSource;
			// Text before the first separator, so "a,b" gives "a"; the whole source if there is
			// none.
			if(sTemporary.IndexOf(sCompart, 0) < 0)
			
				sTemporary1 = sSource;
							
			else

				sTemporary1 = sTemporary.Substring(0,sTemporary.IndexOf(sCompart, 0));

			return sTemporary1;
		}
		
		/// <summary>
		/// 根据一个字符串的指定分割字符取第二个子字符串
		/// </summary>
		/// <param name="sSource">需要截取的字符串</param>
		/// <param name="sCompart">指定的分割字符</param>
		/// <returns>返回分离的第二个子字符串，该字符串被指定的分割字符所包围</returns>
		public static string  strCompartSecond(string sSource,string sCompart)
		{
			string sTemporary = "";
			string sTemporary1 = "";
			
			sTemporary = sSource;
			if(sTemporary.IndexOf(sCompart, 0) < 0)
				
				sTemporary1 = sSource;
							
			else
			{
				// The appended separator gives the second token an end even when it is last: "a,b"
				// becomes "a,b," and yields "b".
				sTemporary = sSource + sCompart;		
				sTemporary1 =  sTemporary.Substring(sTemporary.IndexOf(sCompart, 0) + 1, sTemporary.IndexOf(sCompart, sTemporary.IndexOf(sCompart, 0) + 1) - sTemporary.IndexOf(sCompart, 0) - 1);
			}
			return sTemporary1;
		}


		/// <summary>
		/// 处理SQL语句中的特殊字符串
		/// </summary>
		/// <param name="sSource">需要处理的SQL字符串</param>
		/// <returns>已经处理后的字符串</returns>
		public static string ReplaceStr(string sSource)
		{
			string sTemporary = sSource;
			if(sTemporary.Length > 0 )
			{
				// A backtick becomes two backslash characters, a single quote is doubled, and a
				// double quote gets a backslash before it; an empty string is returned untouched.
				sTemporary =sTemporary.Replace("`","\\\\");
				sTemporary =sTemporary.Replace("'","''");
				sTemporary =sTemporary.Replace("\"","\\"+"\"");
			}
			return sTemporary;
		}

		#region 字符串数组相关操作
		/// <summary>
		/// 判断一个字符串是否在一个数组之中
		/// </summary>
		/// <param name="sArray">字符串数组</param>
		/// <param name="sSource">需要查找的字符串</param>
		/// <returns></returns>
		public static bool strInArray(string[] sArray, string sSource) 
		{ 
			bool bInArray = false;
			for(int i=0;i<sArray.Length;i++)
			{
				// String == compares by value and is case-sensitive; a null entry matches a null
				// sSource.
				if(sArray[i] == sSource) 
				{ 
					bInArray = true; 
					break; 
				}
			}
			return bInArray;
		}


        public static bool IsInList( ArrayList list, string sValue )
        {
            for ( int iCount = 0; iCount < list.Count; iCount++ )
            {
                // ToString is called on each element before comparing, so a null element throws.
                string sTempValue = list[iCount].ToString();
                if ( sTempValue.Equals( sValue ) ) return true;
            }
            return false;
       }

	}
	 #endregion 
}
