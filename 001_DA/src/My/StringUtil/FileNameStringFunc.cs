/*
 * Returns the part of a path after its last backslash.
 */
namespace My.StringUtil
{
	/// <summary>
	/// FileNameStringFunc 的摘要说明。
	/// </summary>
	public class FileNameStringFunc
	{
		public FileNameStringFunc()
		{
		}

        /// <summary>
        /// 根据传入的文件名取得文件名
        /// </summary>
        /// <param name="sFileName">全路径的文件名（包含路径）</param>
        /// <returns>返回真实的文件名</returns>
        public static string getFileName(string sFileName)
        {
            int iPos = 0;

            // Counts characters from the end until a backslash is met. For example, "C:\dir\a.txt"
            // gives iPos 5 and returns "a.txt". A path with no backslash is returned whole, a
            // trailing backslash gives "", and forward slashes are not treated as separators.
            for (int i = sFileName.Length - 1; i >= 0; i--)
            {
                if (sFileName.Substring(i, 1) != "\\")
                    iPos++;
                else
                {
                    break;
                }
            }

            return sFileName.Substring(sFileName.Length - iPos, iPos);
        }
	}
}
