/*
 * Hashes text with MD5 into lowercase hexadecimal, and Base64-encodes or decodes text using the
 * platform's default encoding.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace My.StringUtil
{
	/// <summary>
	/// EncryptFunc 数据加密处理类
	/// </summary>
	public class EncryptFunc
	{
		public EncryptFunc()
		{
		}

		#region MD5加密

		public static string MD5Encrypt16(string strInput)
		{
            // Empty input returns a fixed constant without hashing. Any other input returns 16 hex
            // characters starting at offset 8 of the 32-character digest. Null is not equal to "",
            // so it reaches GetBytes, which throws ArgumentNullException.
            if (strInput != "")
            {
                return MD5Encrypt32(strInput).Substring(8, 16);
            }
            else
                return "8f00b204e9800998";
		}

		public static string MD5Encrypt32(string strInput)
		{
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] t = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(strInput));
			md5.Clear();

			return ByteToHex(t);
		}

        private static string ByteToHex(byte[] b)
        {
            StringBuilder sb = new StringBuilder(b.Length * 2);
            foreach (byte bb in b)
                sb.Append(bb.ToString("x2"));
            return sb.ToString();
        }
		#endregion

		#region 使用Base64编码和解码

		/// <summary>
		/// Base64是一种使用64基的位置计数法。
		/// </summary>
		public static string Base64Encypt(string strInput)
		{
			// Encoding.Default depends on the platform's code page, so text encoded on one machine
			// can decode differently on another.
			byte[] bytes = Encoding.Default.GetBytes(strInput);
			return Convert.ToBase64String(bytes);
		}

		public static string Base64Decode(string strInput)
		{
			byte[] bytes = Convert.FromBase64String(strInput);
			return Encoding.Default.GetString(bytes);
		}

		#endregion
	}
}
