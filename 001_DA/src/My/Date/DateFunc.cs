/*
 * Reformats date-time text. Each method parses the input with Convert.ToDateTime under the current
 * culture and zero-pads every part except the year to two digits. The date parts are joined with
 * the caller's separator and the time parts with colons, using the 24-hour clock. Text that does
 * not parse throws FormatException. A null string converts to DateTime.MinValue, so ConvDate(null,
 * "-") returns "1-01-01".
 */
using System;

namespace My.Date
{
	/// <summary>
	/// DateFunc 的摘要说明。
	/// </summary>
	public class DateFunc
	{
		public DateFunc()
		{
		}

        public static string ConvDate(string sDateTime,string sFormatSign)
        {
            string sRetDate="";
            string sRetYear;
            string sRetMonth;
            string sRetDay;

            // The input is parsed separately for each part; every parse yields the same value.
            sRetYear=Convert.ToDateTime(sDateTime).Year.ToString();
            sRetMonth=Convert.ToDateTime(sDateTime).Month.ToString();
            sRetDay=Convert.ToDateTime(sDateTime).Day.ToString();
            
            // For month 3 and day 5 with separator "-", the result is year + "-03-05". The year is
            // never padded.
            if(sRetMonth.Length==1) sRetMonth="0"+sRetMonth;
            if(sRetDay.Length==1) sRetDay="0"+sRetDay;
            
            sRetDate=sRetYear+sFormatSign+sRetMonth+sFormatSign+sRetDay;
            return sRetDate;
        }

        public static string ConvTime(string sDateTime)
        {
            string sRetTime="";
            string sRetHour;
            string sRetMinite;
            string sRetSecond;

            sRetHour=Convert.ToDateTime(sDateTime).Hour.ToString();
            sRetMinite=Convert.ToDateTime(sDateTime).Minute.ToString();
            sRetSecond=Convert.ToDateTime(sDateTime).Second.ToString();
            
            // For example, 9:05:07 in the morning gives "09:05:07", and 9 in the evening gives
            // "21:05:07".
            if(sRetHour.Length==1) sRetHour="0"+sRetHour;
            if(sRetMinite.Length==1) sRetMinite="0"+sRetMinite;
            if(sRetSecond.Length==1) sRetSecond="0"+sRetSecond;
            
            sRetTime=sRetHour+":"+sRetMinite+":"+sRetSecond;
            return sRetTime;
        }

        public static string ConvDateTime(string sDateTime,string sFormatSign)
        {
            string sRetDatetime="";
            string sRetYear;
            string sRetMonth;
            string sRetDay;
            string sRetHour;
            string sRetMinite;
            string sRetSecond;

            sRetYear=Convert.ToDateTime(sDateTime).Year.ToString();
            sRetMonth=Convert.ToDateTime(sDateTime).Month.ToString();
            sRetDay=Convert.ToDateTime(sDateTime).Day.ToString();
            sRetHour=Convert.ToDateTime(sDateTime).Hour.ToString();
            sRetMinite=Convert.ToDateTime(sDateTime).Minute.ToString();
            sRetSecond=Convert.ToDateTime(sDateTime).Second.ToString();
            
            if(sRetMonth.Length==1) sRetMonth="0"+sRetMonth;
            if(sRetDay.Length==1) sRetDay="0"+sRetDay;
            if(sRetHour.Length==1) sRetHour="0"+sRetHour;
            if(sRetMinite.Length==1) sRetMinite="0"+sRetMinite;
            if(sRetSecond.Length==1) sRetSecond="0"+sRetSecond;
            
            // A single space separates the date from the time, for example year + "/03/05
            // 09:05:07" with separator "/".
            sRetDatetime=sRetYear+sFormatSign+sRetMonth+sFormatSign+sRetDay
                +" "+sRetHour+":"+sRetMinite+":"+sRetSecond;
            return sRetDatetime;
        }
	}
}
