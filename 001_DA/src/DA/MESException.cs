/*
 * Application exception that carries an id (scid), an application error code and a message. The
 * message is an <apperr> XML fragment built from name/value pairs plus the inner exception's text.
 * The message is built by a static method inside the base constructor call, before the fields are
 * set. NativeErrorCode reports SqlException.Number for SQL errors and HResult for any other inner
 * exception.
 */
using System;
using System.Net;
using System.Text;
using System.Data.SqlClient;
using System.Reflection;


namespace DA
{
    /// <summary>
    /// MESException 的摘要说明。
    /// Application Error Description format: msg structure
    /// (received from DB):
    /// <apperr>
    ///		<apperrid></apperrid>
    ///		<apperrmsg></apperrmsg>  -- 当appErrMsg 为空时启用
    ///		<parm1></parm1>
    ///		<parm2></parm2>
    ///		.........
    ///		<parmN></parmN>
    /// </apperr>
    /// </summary>
    /// 
    public class MESException:ApplicationException
    {
        protected string scid;
        protected string appErrDescription = null;
        protected int    appErrorCode;
		
        /// <summary>
        /// Chains to the main constructor with no inner exception.
        /// </summary>
        public MESException(string scid, int appErr, string[] msgParms): this(scid, appErr, null, msgParms)
        {
        }
        public MESException(string scid, int appErr, Exception e, string[] msgParms) : base(GetAppErrMsgFromParams(msgParms, e), e)
        {
            this.scid          = scid;
            appErrorCode       = appErr;
        }
        /// <summary>
        /// Encodes with WebUtility: under Mono, HttpUtility switches the process to web
        /// configuration, after which the program's own app settings can no longer be read.
        /// </summary>
        protected static string GetAppErrMsgFromParams(string[] list, Exception e)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<apperr>");
            if (list != null)
            {
                int len = list.Length;
                // Items are read as name/value pairs, and an odd trailing item is dropped. For
                // example, {"parm1","a","parm2"} yields only <parm1>a</parm1>.
                if (len % 2 == 1)
                    len--;
                // Element names are HTML-encoded as well as values. A null name makes ToString
                // throw NullReferenceException.
                for (int i = 0; i < len; i += 2)
                    sb.AppendFormat("<{0}>{1}</{0}>",
                        WebUtility.HtmlEncode(list[i].ToString()),
                        WebUtility.HtmlEncode(list[i + 1]));
            }
            // The whole inner exception text, as returned by ToString, goes into an <inner>
            // element.
            if( e != null)
                sb.AppendFormat("<{0}>{1}</{0}>",
                        WebUtility.HtmlEncode("inner"),
                        WebUtility.HtmlEncode(e.ToString()));
            sb.Append("</apperr>");

            return sb.ToString();
        }
		
        public int    ApplicationErrorCode { get { return appErrorCode; } }
        /// <summary>
        /// Returns 0 when there is no inner exception.
        /// </summary>
        public int    NativeErrorCode      
        { 
             get 
             {
                 if( InnerException == null)
                     return 0;
                 if( InnerException is SqlException )
                    return ((SqlException)InnerException).Number;
                 else
                    return   InnerException.HResult;
             } 
        }

        public string ApplicationErrorDescription   { get { return Message; } }
        public string SCID                          { get { return scid; } }
        public string NativeErrorDescription        
        { 
            get 
            {
                if( InnerException != null)
                    return InnerException.Message;
                return string.Empty;
            } 
        }
    }
}
