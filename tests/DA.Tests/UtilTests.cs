/*
 * Checks static string, date, encoding and comparison helpers and MESException, each through fixed
 * inputs and expected outputs. Input that can't be parsed is expected to raise FormatException
 * rather than return a value.
 */
using System;
using System.Collections;
using My.Date;
using My.StringUtil;
using NUnit.Framework;

namespace DA.Tests
{
	public class UtilServiceTests
	{
		/// <summary>
		/// Values are parsed by type, so "3.0" equals "3" as decimal and "2005-03-07 00:00" equals
		/// the bare date; in these cases "&lt;&gt;" and the "string" type give false even where the
		/// values differ.
		/// </summary>
		[TestCase("5", ">", "3", "int", true)]
		[TestCase("3", ">=", "3", "decimal", true)]
		[TestCase("2.5", "<", "2.4", "decimal", false)]
		[TestCase("2", "<=", "3", "int", true)]
		[TestCase("3.0", "=", "3", "decimal", true)]
		[TestCase("2005-03-08", ">", "2005-03-07", "datetime", true)]
		[TestCase("2005-03-07", ">=", "2005-03-08", "datetime", false)]
		[TestCase("2005-03-07", "<", "2005-03-08", "datetime", true)]
		[TestCase("2005-03-07", "<=", "2005-03-07", "datetime", true)]
		[TestCase("2005-03-07 00:00", "=", "2005-03-07", "datetime", true)]
		[TestCase("5", "<>", "3", "int", false)]
		[TestCase("5", ">", "3", "string", false)]
		public void GetOpResult_compares_by_type_and_operator(string item, string op, string value, string type, bool expected)
		{
			Assert.AreEqual(expected, UtilService.GetOpResult(item, op, value, type));
		}

		[Test]
		public void GetOpResult_throws_on_a_value_that_is_not_of_the_type()
		{
			// A value that doesn't parse throws instead of giving false.
			Assert.Throws<FormatException>(() => UtilService.GetOpResult("abc", ">", "3", "int"));
			Assert.Throws<FormatException>(() => UtilService.GetOpResult("not a date", "<", "2005-03-07", "datetime"));
		}
	}

	public class StringUtilTests
	{
		[Test]
		public void Quotes_are_doubled_for_SQL()
		{
			// Each single quote is doubled; ConvStringForDb also wraps the result in quotes.
			Assert.AreEqual("O''Neil''s", StringUtil.stringConvert("O'Neil's"));
			Assert.AreEqual("'O''Neil'", DBOperator.ConvStringForDb("O'Neil"));
			// The expected text is a, two backslashes, b, two quotes, c, backslash, double quote,
			// d: the backtick becomes two backslashes, the single quote is doubled and the double
			// quote gets a backslash.
			Assert.AreEqual("a\\\\b''c\\\"d", StringFunc.ReplaceStr("a`b'c\"d"));
			Assert.AreEqual("", StringFunc.ReplaceStr(""));
		}

		[Test]
		public void DeleteUnVisibleChar_drops_control_characters_below_16()
		{
			Assert.AreEqual("ab c\u001f", StringUtil.DeleteUnVisibleChar("a\r\nb\t c\u001f"));
		}
	}

	public class StringFuncTests
	{
		[Test]
		public void IndexOfStr_finds_an_item_ignoring_case_and_spaces()
		{
			// Items are trimmed and compared ignoring case; the result is the zero-based position,
			// or -1 when absent or the list is empty.
			Assert.AreEqual(1, StringFunc.IndexOfStr("a, B ,c", "b", ","));
			Assert.AreEqual(2, StringFunc.IndexOfStr("a,b,c", "C", ","));
			Assert.AreEqual(-1, StringFunc.IndexOfStr("a,b,c", "d", ","));
			Assert.AreEqual(-1, StringFunc.IndexOfStr("", "a", ","));
		}

		[Test]
		public void Items_are_replaced_removed_and_added()
		{
			// Only whole items equal to "a" are replaced, every occurrence of them.
			Assert.AreEqual("x,b,x", StringFunc.StrCompartReplace("a,b,a", "a", "x", ","));
			Assert.AreEqual("", StringFunc.StrCompartReplace("", "a", "x", ","));
			Assert.AreEqual("b", StringFunc.StrCompartDivide("a,b,a", "a", ","));
			// An item already present is not added again; added to an empty list it stands alone,
			// without a separator.
			Assert.AreEqual("a,b", StringFunc.strCompartDistAdd("a,b", "b", ","));
			Assert.AreEqual("a,b,c", StringFunc.strCompartDistAdd("a,b", "c", ","));
			Assert.AreEqual("c", StringFunc.strCompartDistAdd("", "c", ","));
		}

		[Test]
		public void First_second_and_rest_of_a_list()
		{
			Assert.AreEqual("a", StringFunc.strCompartFirst("a,b,c", ","));
			// Text without the separator is returned whole, by strCompartFirst, strCompartSecond
			// and StrCompartLeftDivide alike.
			Assert.AreEqual("abc", StringFunc.strCompartFirst("abc", ","));
			Assert.AreEqual("b", StringFunc.strCompartSecond("a,b,c", ","));
			Assert.AreEqual("b", StringFunc.strCompartSecond("a,b", ","));
			Assert.AreEqual("abc", StringFunc.strCompartSecond("abc", ","));
			Assert.AreEqual("b,c", StringFunc.StrCompartLeftDivide("a,b,c", ","));
			Assert.AreEqual("abc", StringFunc.StrCompartLeftDivide("abc", ","));
		}

		[Test]
		public void Membership_in_arrays_and_lists()
		{
			Assert.IsTrue(StringFunc.strInArray(new[] { "a", "b" }, "b"));
			// Unlike IndexOfStr, strInArray is case-sensitive.
			Assert.IsFalse(StringFunc.strInArray(new[] { "a", "b" }, "B"));
			// The int 1 in the list matches the string "1".
			Assert.IsTrue(StringFunc.IsInList(new ArrayList { 1, "b" }, "1"));
			Assert.IsFalse(StringFunc.IsInList(new ArrayList { "a" }, "b"));
		}

		[Test]
		public void GetFileName_takes_the_text_after_the_last_backslash()
		{
			Assert.AreEqual("b.txt", FileNameStringFunc.getFileName(@"C:\dir\b.txt"));
			Assert.AreEqual("b.txt", FileNameStringFunc.getFileName("b.txt"));
			// A trailing backslash leaves nothing after it, so the result is empty.
			Assert.AreEqual("", FileNameStringFunc.getFileName(@"C:\dir\"));
		}
	}

	public class EncryptFuncTests
	{
		[Test]
		public void MD5_gives_the_standard_hex_digest()
		{
			Assert.AreEqual("900150983cd24fb0d6963f7d28e17f72", EncryptFunc.MD5Encrypt32("abc"));
			// The 16-character digest is the 32-character one from offset 8, as the last assertion
			// checks for the empty string.
			Assert.AreEqual("3cd24fb0d6963f7d", EncryptFunc.MD5Encrypt16("abc"));
			Assert.AreEqual("8f00b204e9800998", EncryptFunc.MD5Encrypt16(""));
			Assert.AreEqual(EncryptFunc.MD5Encrypt32("").Substring(8, 16), EncryptFunc.MD5Encrypt16(""));
		}

		[Test]
		public void Base64_round_trip_and_bad_input()
		{
			Assert.AreEqual("YWJj", EncryptFunc.Base64Encypt("abc"));
			// The round trip of non-ASCII text holds only if encoding and decoding use the same
			// character encoding.
			Assert.AreEqual("水质 abc", EncryptFunc.Base64Decode(EncryptFunc.Base64Encypt("水质 abc")));
			Assert.Throws<FormatException>(() => EncryptFunc.Base64Decode("not base64!"));
		}
	}

	public class DateFuncTests
	{
		[Test]
		public void Dates_and_times_are_zero_padded()
		{
			// One-digit month and day are padded, and 9 PM becomes 21.
			Assert.AreEqual("2005/03/07", DateFunc.ConvDate("2005-3-7", "/"));
			Assert.AreEqual("21:05:03", DateFunc.ConvTime("2005-3-7 9:05:03 PM"));
			Assert.AreEqual("2005-03-07 21:05:03", DateFunc.ConvDateTime("2005-3-7 21:5:3", "-"));
		}

		[Test]
		public void Text_that_is_not_a_date_throws()
		{
			Assert.Throws<FormatException>(() => DateFunc.ConvDate("tomorrow", "-"));
			// Hour 25 is out of range, so it throws like non-date text.
			Assert.Throws<FormatException>(() => DateFunc.ConvTime("25:00"));
		}
	}

	public class ExceptionTests
	{
		[Test]
		public void MESException_message_is_encoded_xml_of_the_pairs_and_the_inner_error()
		{
			InvalidOperationException inner = new InvalidOperationException("a<b");
			// Entries pair up as name then value; the unpaired last entry "odd" produces no
			// element before <inner>.
			MESException e = new MESException("SC1", 42, inner, new[] { "apperrid", "7", "parm1", "x&y", "odd" });
			// Values are XML-escaped, & becoming &amp;, and so is the inner message.
			StringAssert.StartsWith("<apperr><apperrid>7</apperrid><parm1>x&amp;y</parm1><inner>", e.Message);
			StringAssert.Contains("a&lt;b", e.Message);
			StringAssert.EndsWith("</inner></apperr>", e.Message);
			Assert.AreEqual(e.Message, e.ApplicationErrorDescription);
			Assert.AreEqual(42, e.ApplicationErrorCode);
			Assert.AreEqual("SC1", e.SCID);
			// The native code and description come from the inner exception.
			Assert.AreEqual(inner.HResult, e.NativeErrorCode);
			Assert.AreEqual("a<b", e.NativeErrorDescription);
			// The test settings must define ConnStr.
			Assert.IsNotNull(System.Configuration.ConfigurationManager.AppSettings["ConnStr"], "the program's settings stay readable");
		}
	}
}
