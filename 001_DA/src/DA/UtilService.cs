/*
 * Tests a value against another with the comparison operator given as text, converting both
 * strings to decimal when the type name is "decimal" or "int" and to DateTime when it is
 * "datetime".
 */
namespace DA
{
	using System;

	/// <summary>
	/// Summary description for UtilService.
	/// </summary>
	public class UtilService
	{
		public static bool GetOpResult(string parItemValue, string parOp, string parValue, string parDateType)
		{
			// Stays false for any other type name or operator text, so an unknown operator gives
			// false rather than an error.
			bool isSuccess = false;
			if (parDateType == "decimal" || parDateType == "int")
			{
				switch (parOp)
				{
					case ">":
						// Example: item "10", operator ">=", value "9.5" with type "int" gives
						// true, since both sides become decimals. Text that does not parse makes
						// Convert throw, and a null string converts to 0.
						isSuccess = Convert.ToDecimal(parItemValue) > Convert.ToDecimal(parValue);
						break;
					case ">=":
						isSuccess = Convert.ToDecimal(parItemValue) >= Convert.ToDecimal(parValue);
						break;
					case "<":
						isSuccess = Convert.ToDecimal(parItemValue) < Convert.ToDecimal(parValue);
						break;
					case "<=":
						isSuccess = Convert.ToDecimal(parItemValue) <= Convert.ToDecimal(parValue);
						break;
					case "=":
						isSuccess = Convert.ToDecimal(parItemValue) == Convert.ToDecimal(parValue);
						break;
				}
			}
			if (parDateType == "datetime")
			{
				switch (parOp)
				{
					case ">":
						// Parsing follows the current culture, so the same date text can compare
						// differently on machines with other settings.
						isSuccess = Convert.ToDateTime(parItemValue) > Convert.ToDateTime(parValue);
						break;
					case ">=":
						isSuccess = Convert.ToDateTime(parItemValue) >= Convert.ToDateTime(parValue);
						break;
					case "<":
						isSuccess = Convert.ToDateTime(parItemValue) < Convert.ToDateTime(parValue);
						break;
					case "<=":
						isSuccess = Convert.ToDateTime(parItemValue) <= Convert.ToDateTime(parValue);
						break;
					case "=":
						isSuccess = Convert.ToDateTime(parItemValue) == Convert.ToDateTime(parValue);
						break;
				}
			}		
			return isSuccess;
		}

		public UtilService()
		{
		}
	}
}
