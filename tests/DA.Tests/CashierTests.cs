/*
 * Drives Cashier2006DA against a database that the fixture fills through its own connections. A
 * one-time setup writes master data. Each test gets a new Cashier2006DA that is disposed
 * afterwards, and walks one group of calls. The helpers seed rows with positional parameters, post
 * charges with fixed defaults, and read an account's open items. They also turn returned values
 * into decimals so amounts compare exactly.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using NUnit.Framework;

namespace DA.Tests
{
	// The hotel cashier data access (Cashier2006DA) against the schema 001_DA/schema/Cashier.sql in the
	// stand-in server, one test per group of its calls, each in the order a cashier works. Every test uses
	// its own accounts, rooms and clerk, so the tests do not see each other's rows.
	[TestFixture]
	public class CashierTests
	{
		/// <summary>
		/// Created before every test and disposed after it, so no connection or adapter state
		/// carries over from one test to the next.
		/// </summary>
		Cashier2006DA da;

		// Seeds rows of master data that no procedure writes, with parameters @p0, @p1, ...
		static void Seed(string sql, params object[][] rows)
		{
			// Opens a separate connection from the configured connection string on each call,
			// apart from the one the tested instance holds. The using block closes it again.
			using (SqlConnection con = new SqlConnection(global::DA.AppConfig.DBConnectionString))
			{
				con.Open();
				// With no rows given, the statement still runs once with no parameters, which the
				// plain UPDATE seeds rely on. Otherwise it runs once per row.
				foreach (object[] values in rows.Length == 0 ? new[] { new object[0] } : rows)
					using (SqlCommand cmd = new SqlCommand(sql, con))
					{
						// Values bind by position: the first is @p0, the second @p1, and so on.
						// AddWithValue infers each SQL type from the .NET value.
						for (int i = 0; i < values.Length; i++)
							cmd.Parameters.AddWithValue("@p" + i, values[i]);
						cmd.ExecuteNonQuery();
					}
			}
		}

		static void Account(int acct, int type, string name, int grp = 0)
		{
			// grp defaults to 0. The group test passes the group account here to make an account a
			// member.
			Seed("INSERT INTO account (acct, accttype, name, grpacct) VALUES (@p0, @p1, @p2, @p3)", new object[] { acct, type, name, grp });
		}

		// A guest account with one stay (register) in a room, arrived 10th, leaving 20th December.
		static void Guest(int acct, int register, string room, string name, int grp = 0)
		{
			// Account type 1 is the type Post passes by default.
			Account(acct, 1, name, grp);
			// Each stay carries a room fee of 300, and its arrival and departure dates lie on
			// either side of the seeded hotel date.
			Seed("INSERT INTO register (register, acct, room, name, arrdate, dptdate, rmfee) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
				new object[] { register, acct, room, name, new DateTime(2026, 12, 10), new DateTime(2026, 12, 20), 300m });
		}

		static decimal Dec(object value)
		{
			// Parses the value's text with the invariant culture, so decimal cells, float cells
			// and string results all compare exactly, for example "15.0000" becomes 15.
			// NumberStyles.Float also accepts an exponent.
			return decimal.Parse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Runs once before any test, so every test sees these rows.
		/// </summary>
		[OneTimeSetUp]
		public void MasterData()
		{
			// Codes 1000, 1001, 1002 and 1900 have type "D", and codes 9000, 9001, 9200 and 9300
			// have type "P". Only 9001 carries a currency, USD.
			Seed("INSERT INTO trncfg (transcode, descp, type, excode) VALUES (@p0, @p1, @p2, @p3)",
				new object[] { 1000, "Room fee", "D", "" }, new object[] { 1001, "Restaurant", "D", "" },
				new object[] { 1002, "Minibar", "D", "" }, new object[] { 1900, "Card top-up", "D", "" },
				new object[] { 9000, "Cash", "P", "" }, new object[] { 9001, "USD cash", "P", "USD" },
				new object[] { 9200, "Member card", "P", "" }, new object[] { 9300, "Card discount", "P", "" });
			// The room-fee, hourly and long-short keys all point at code 1000, and the
			// saved-amount key points at 1900. The tests read these back by key.
			Seed("INSERT INTO systeminfo (code, value) VALUES (@p0, @p1)", new object[] { "HotelDate", "2026-12-13" },
				new object[] { "RmFeeCode", "1000" }, new object[] { "HourRmFeeCode", "1000" },
				new object[] { "LongShortFee", "1000" }, new object[] { "SaveAmountCode", "1900" });
			// A rate of 7 makes 10 USD worth 70, and 70 worth 10 USD, in the currency checks.
			Seed("INSERT INTO exchange (excode, exrate) VALUES (@p0, @p1)", new object[] { "USD", 7.0 });
			// Every room is type DLX with rate 300 and hourly rate 50.
			foreach (string room in new[] { "5101", "5102", "5103", "5201", "5301", "5302", "5701", "5901" })
				Seed("INSERT INTO room (room, rmtype, rate, hourrate) VALUES (@p0, 'DLX', 300, 50)", new object[] { room });
			Seed("INSERT INTO folioitem (code, descp) VALUES (@p0, @p1)", new object[] { "A", "Main" }, new object[] { "B", "Bar" });
			Seed("INSERT INTO clerk (clerk, name, password, authtype) VALUES (@p0, @p1, @p2, @p3)", new object[] { "C4", "Audit", "pw", 1 });
			Seed("INSERT INTO cancelreason (type, reason) VALUES (@p0, @p1)", new object[] { 1, "Wrong posting" });
			Seed("INSERT INTO posttemplate (code, type, descp, postctrl) VALUES (@p0, @p1, @p2, @p3)", new object[] { "T1", 1, "Meals", "1100" });
			Seed("INSERT INTO posttemplate_detail (code, type, folio, transcodelist) VALUES (@p0, @p1, @p2, @p3)", new object[] { "T1", 1, "B", "1001" });
			Seed("INSERT INTO special_type (type, descp) VALUES (@p0, @p1)", new object[] { 1, "Company" });
			Seed("INSERT INTO fastsearch_menu (id, title, field) VALUES (@p0, @p1, @p2)", new object[] { 1, "Name", "name" });
			// Two cards are seeded. The first has a balance of 500 and is the one the card test
			// spends. The second is also put on the bad-card list below, and the tests expect it
			// to be reported as "3".
			Seed("INSERT INTO memcard (cardid, cardno, password, name, company, balance) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
				new object[] { "M1", "CARD1", "123", "Zhou", "ACME", 500 }, new object[] { "M9", "CARD9", "999", "Lost", "LOST", 0 });
			// Voucher tiers for code 1001 give a face of 10 from 100 and 50 from 500, so 150 of
			// charges earns only the 10.
			Seed("INSERT INTO gift (transcode, minamount, face) VALUES (1001, @p0, @p1)", new object[] { 100, 10 }, new object[] { 500, 50 });
			Seed("INSERT INTO badcard (cardno) VALUES (@p0)", new object[] { "CARD9" });
		}

		[SetUp]
		public void Open()
		{
			da = new Cashier2006DA();
		}

		[TearDown]
		public void Close()
		{
			da.Dispose();
		}

		string[] Post(int acct, int register, string room, int code, string amount, string clerk, string folio = "A", string accttype = "1")
		{
			// Posts one charge, taking account, stay, room, code, amount, clerk, folio and account
			// type from the arguments and fixing the rest. The tests read element 0 as "1" when
			// the posting went through and "0" when it was refused.
			return da.inCashierPostTransDA(acct.ToString(), register.ToString(), accttype, room, "", "", code.ToString(), "0",
				amount, "", folio, "note", "0", clerk, "m");
		}

		// The open items of an account (all folios, or one).
		DataRow[] Items(int acct, string folio = "")
		{
			// Passes "0" as the stay and "1" as the account type. The open items are in Tables[1],
			// while Tables[0] holds the folio rows, as the folio test reads descp from there. An
			// empty folio means every folio.
			return da.GetFolioItemForGstDA(acct.ToString(), "0", "1", folio).Tables[1].Rows.Cast<DataRow>().ToArray();
		}

		[Test]
		public void SettleAndCheckOut()
		{
			Guest(5101, 51010, "5101", "Li");
			// Two charges, 120 and 30, put 150 on folio A. The settle calls below are measured
			// against that total.
			Assert.AreEqual("1", Post(5101, 51010, "5101", 1001, "120", "C1")[0]);
			Assert.AreEqual("1", Post(5101, 51010, "5101", 1002, "30", "C1")[0]);
			DataRow[] items = Items(5101);
			CollectionAssert.AreEqual(new[] { 120m, 30m }, items.Select(r => Dec(r["amount"])));
			// open items hold the check-out back
			Assert.AreEqual(0, da.CheckOutRoomByUnitInvoiceDA("5101", "51010", "5101", "C1", "0"));
			// a payment that does not cover the items settles nothing
			CollectionAssert.AreEqual(new[] { 0, 0 }, da.inCashierSettleDA("5101", "51010", "1", "5101", "A", "9000", "100", "", "",
				"0", "", "", "", "", "", "", "0", "C1", "u1"));
			// 150 covers both items, while the earlier 100 returned { 0, 0 }. Element 0 is the
			// success flag and element 1 the receipt number used next.
			int[] settled = da.inCashierSettleDA("5101", "51010", "1", "5101", "A", "9000", "150", "R1", "paid",
				"0", "", "", "", "", "", "", "0", "C1", "u1");
			Assert.AreEqual(1, settled[0]);
			// Three rows: the two charges and the cash payment that cleared them.
			Assert.AreEqual(3, da.GetTransListByReceiptNoDA(settled[1].ToString()).Tables[0].Rows.Count);
			// No open items are left on the stay, which is why the same check-out now returns 1.
			Assert.AreEqual(0, da.IfExistAccountInTransByRegisterDA("51010"));
			Assert.AreEqual(1, da.CheckOutRoomByUnitInvoiceDA("5101", "51010", "5101", "C1", "0"));
			Assert.AreEqual(1, da.GetCheckOutNoAddRoomFeeDA("C1").Tables[0].Rows.Count);
			Assert.AreEqual(1, da.CancelCheckOutRoomDA("51010", "5101", "C1", "m"));
			// A second cancel finds nothing checked out and returns 0.
			Assert.AreEqual(0, da.CancelCheckOutRoomDA("51010", "5101", "C1", "m"));

			// a guest whose company pays: at check-out the stay's open items go over to the company account
			Guest(5103, 51030, "5103", "Ma");
			Account(5109, 3, "Ma Trading");
			// The folio row names 5109 as the account that the automatic check-out transfer below
			// sends folio A to.
			Seed("INSERT INTO folio (acct, accttype, code, descp, txtocompanyacct) VALUES (5103, 1, 'A', 'Main', 5109)");
			Post(5103, 51030, "5103", 1001, "70", "C1");
			string serial = Items(5103)[0]["serial"].ToString();
			// The unknown serial 99999 is dropped, so the first row holds the real serial.
			Assert.AreEqual(serial, da.GetSerialListByItemListDA("A", "5103", "51030", serial + ",99999").Tables[0].Rows[0]["serial"].ToString());
			Assert.AreEqual(70m, Dec(da.GetSumFeeByItemSelDA("51030", serial).Tables[0].Rows[0]["amount"]));
			// Moves the stay's open 70 to the company account before check-out.
			Assert.AreEqual(1, da.CheckOutAutoTxToTaMainDA("5103", "51030", "C1"));
			Assert.AreEqual(70m, Dec(Items(5109)[0]["amount"]));
			Assert.AreEqual(1, da.CheckOutRoomByUnitInvoiceDA("5103", "51030", "5103", "C1", "0"));
			// with someone new in the room only the forced cancel takes the check-out back
			Guest(5104, 51040, "5103", "Next");
			Assert.AreEqual(0, da.CancelCheckOutRoomDA("51030", "5103", "C1", "m"));
			Assert.AreEqual(1, da.CancelCheckOutRoomForceDA("51030", "5103", "C1", "m"));
			Assert.AreEqual(2, da.GetBatchGstListDA("5103", "", "", "", "", "", "", "I", "0", "0", "1", "").Tables[0].Rows.Count);
			Assert.AreEqual(0, da.IfAddHourRoomFeeDA("51030"));

			// pre-settle two days of room fee in advance with the open charges, one a posted room fee, then take it back
			Guest(5102, 51020, "5102", "Guest A");
			Post(5102, 51020, "5102", 1001, "50", "C1");
			Post(5102, 51020, "5102", 1000, "300", "C1");
			// Two days at 300 give 600 in fee[0]. Adding the open 50 and 300 gives 950 in fee[1].
			// fee[2] is expected to be "1".
			string[] fee = da.GetForeordainRoomFeeDA("5102", "51020", "1", "5102", "1", "2", "C1");
			Assert.AreEqual(new[] { 600m, 950m }, new[] { Dec(fee[0]), Dec(fee[1]) });
			Assert.AreEqual("1", fee[2]);
			// Prepares the same 600 as a temporary room fee for clerk C1 and user u1.
			Assert.AreEqual(600m, Dec(da.PreCalRmFeeDA("5102", "1", "51020", "5102", "1", "2", "C1", "u1")[0]));
			// without the prepared room fee the payment is too much
			da.DeleteTransTempDA("51020", "C1", "u1");
			// With the temporary fee deleted, the open items total only 50 + 300 = 350, so 950 is
			// too much and nothing is pre-settled.
			CollectionAssert.AreEqual(new[] { 0, 0 }, da.inCashierPreSettleDA("5102", "51020", "1", "5102", "A", "9000", "950", "", "", "",
				"", "", "", "C1", "u1", "2026-12-15 12:00:00", "1"));
			// Prepares the temporary fee again so that 950 matches.
			da.PreCalRmFeeDA("5102", "1", "51020", "5102", "1", "2", "C1", "u1");
			int[] pre = da.inCashierPreSettleDA("5102", "51020", "1", "5102", "A", "9000", "950", "", "", "", "", "", "",
				"C1", "u1", "2026-12-15 12:00:00", "1");
			Assert.AreEqual(1, pre[0]);
			Assert.AreEqual(1, da.GetPreReceiptListDA("5102", "1", "51020").Tables[0].Rows.Count);
			// The receipt's completion time is the one passed to the pre-settlement.
			Assert.AreEqual(new DateTime(2026, 12, 15, 12, 0, 0), DateTime.Parse(da.GetMaxCompleteDateFromReceiptDA("51020")));
			// No open items remain on the stay after the pre-settlement.
			Assert.AreEqual(0, da.GetTransItemNumberDA("51020", "5102", "1"));
			// Takes the pre-settlement back by its receipt number, pre[1].
			Assert.AreEqual(1, da.OperBackPreSettledDA("5102", "51020", pre[1].ToString(), "2026-12-14", "1", "5102", "C1"));
			// the charges and the payment are open again, only the advance room fee is gone
			Assert.AreEqual(new[] { 50m, 300m, -950m }, Items(5102).Select(r => Dec(r["amount"])).ToArray());
		}

		[Test]
		public void PostingRoomFeesCurrencyAndCodes()
		{
			Guest(5201, 52010, "5201", "Guest B");
			// A credit limit of 100 caps what the stay may run up.
			Seed("UPDATE account SET credit = 100 WHERE acct = @p0", new object[] { 5201 });
			string[] can = da.inCashierCanPostTransDA("5201", "52010", "1", "80", "1001", "C2");
			Assert.AreEqual("1", can[0]);
			Post(5201, 52010, "5201", 1001, "80", "C2");
			// After 80 has been posted, 30 would exceed the limit of 100. can[1] is the 20 still
			// allowed.
			can = da.inCashierCanPostTransDA("5201", "52010", "1", "30", "1001", "C2");
			Assert.AreEqual("0", can[0]);
			Assert.AreEqual(20m, Dec(can[1]));
			// an unknown code posts nothing
			Assert.AreEqual("0", Post(5201, 52010, "5201", 4444, "10", "C2")[0]);

			string[] hour = da.GetHourRoomFeeDA("5201", "150", "C2");
			Assert.AreEqual("1", hour[0]);
			Assert.AreEqual(150m, Dec(hour[1]));
			Assert.AreEqual("1000", da.GetRoomFeeTransCodeForGstDA("52010"));
			// With rate 300 and "2", the room fee is expected to be 150, the same amount the
			// posting below puts on the folio.
			Assert.AreEqual(150m, Dec(da.GetRoomFeeForGstDA("52010", "", "300", "2")));
			Assert.AreEqual(0, da.IfAddRoomFeeDA("52010"));
			Assert.AreEqual("1", da.TransPostRoomFeeDA("5201", "52010", "5201", "300", "300", "2", "C2", "m")[0]);
			// The flag moves from 0 to 1 once the room fee has been posted.
			Assert.AreEqual(1, da.IfAddRoomFeeDA("52010"));
			// The folio holds the restaurant charge of 80 and the room fee of 150. The refused and
			// unknown postings added nothing.
			CollectionAssert.AreEqual(new[] { 80m, 150m }, Items(5201).Select(r => Dec(r["amount"])));

			// Returns the description, type and currency of a code; the second argument is empty
			// here.
			CollectionAssert.AreEqual(new[] { "USD cash", "P", "USD" }, da.GetTrnCfgDescpByCodeDA("9001", ""));
			CollectionAssert.AreEqual(new[] { "1000", "Room fee" }, da.GetTrnCfgCodeBySystemInforDA("RmFeeCode"));
			CollectionAssert.AreEqual(new[] { "1000", "Room fee" }, da.GetLongShortFeeDA());
			// 10 USD at rate 7 gives 70 in local currency, and local[1] names the currency.
			string[] local = da.GetAmountByForeignDA("9001", "10", "52010");
			Assert.AreEqual(70m, Dec(local[0]));
			Assert.AreEqual("USD", local[1]);
			// The reverse: 70 local gives 10 USD, with the rate 7 in element 2.
			string[] foreign = da.GetAmountForeignByRmbDA("9001", "70", "52010");
			Assert.AreEqual(10m, Dec(foreign[0]));
			Assert.AreEqual(7m, Dec(foreign[2]));
		}

		[Test]
		public void Transfers()
		{
			Guest(5301, 53010, "5301", "Chen");
			Guest(5302, 53020, "5302", "Liu");
			Account(5309, 4, "AR Travel");
			Post(5301, 53010, "5301", 1001, "100", "C3");
			Post(5301, 53010, "5301", 1002, "40", "C3");
			// first is the serial of the 100 restaurant charge, the only item moved below.
			string first = Items(5301)[0]["serial"].ToString();
			// The arrays hold one entry per source stay. Here one stay and one serial go to folio
			// A of the other stay.
			int[] tx = da.inCashierTransferToFrontDA(new[] { "5301" }, new[] { "53010" }, new[] { "1" }, new[] { "5301" }, new[] { "A" },
				"0", "0", "5302", "53020", "1", "A", "to Liu", "0", new[] { first }, new[] { "" }, new[] { "" }, new[] { "" }, "C3", "u3", "m");
			Assert.AreEqual(1, tx[0]);
			// The 40 charge stays behind, and the 100 arrives as the target's only item.
			Assert.AreEqual(1, da.GetTransItemNumberDA("53010", "5301", "1"));
			Assert.AreEqual(1, da.GetTransItemNumberByFolioDA("53020", "5302", "1", "A"));
			Assert.AreEqual(1, da.IfFrontAutoTransferDA(first));
			// more than the folio holds cannot be transferred
			string[] total = da.GetTransferTotalAmountDA("5302", "53020", "1", "200", "A", "C3");
			Assert.AreEqual("0", total[0]);
			Assert.AreEqual(100m, Dec(total[1]));
			// the transfer is taken back
			Assert.AreEqual(1, da.RightMenuCancelTxToReceiptDA("5302", "53020", "1", "5302", "A", tx[1].ToString(), "5301", "1", "A",
				"boss", "wrong guest", "", "", "", "m", "C3"));
			// Both original charges are open on the source again.
			Assert.AreEqual(2, da.GetTransItemNumberDA("53010", "5301", "1"));
			Assert.AreEqual(1, da.GetCancleReceiptDA("C3").Tables[0].Rows.Count);
			Assert.AreEqual("Liu", da.GetTxTransGstNameByAcctDA("5302", "1", "53020"));

			// merging: both accounts go to Liu; the result lists one receipt per account
			Guest(5303, 53030, "5301", "Chen Jr");
			Post(5303, 53030, "5301", 1001, "10", "C3");
			// Merges two source stays into one target with empty serial lists. The tests expect
			// everything open to move: 100 and 40 from the first stay and 10 from the second.
			string[] merged = da.HeZhangTransferToFrontDA(new[] { "5301", "5303" }, new[] { "53010", "53030" }, new[] { "1", "1" },
				new[] { "5301", "5301" }, new[] { "A", "A" }, "0", "0", "5302", "53020", "1", "A", "merge", "0", new[] { "", "" },
				new[] { "", "" }, new[] { "", "" }, new[] { "", "" }, "C3", "u3", "m");
			Assert.AreEqual("1", merged[0]);
			// One receipt per source stay, joined with commas. Element 2 lists the source accounts
			// in order.
			Assert.AreEqual(2, merged[1].Split(',').Length);
			Assert.AreEqual("5301,5303", merged[2]);
			// Three items at the target: 100, 40 and 10.
			Assert.AreEqual(3, Items(5302).Length);

			// to accounts receivable
			int[] ar = da.inCashierTransferToArDA("5302", "53020", "1", "5302", "A", "0", "5309", "to AR", "0", "", "", "", "", "C3", "u3", "m");
			Assert.AreEqual(1, ar[0]);
			Assert.AreEqual(0, Items(5302).Length);
			Assert.AreEqual(1, da.GetTxToArReceiptByManDA("C3").Tables[0].Rows.Count);

			// a folio set to pass its items on to another stay
			Post(5301, 53010, "5301", 1002, "25", "C3", "B");
			// The folio row sends folio B's items to stay 53020, with 20 in totalcomm as the cap.
			Seed("INSERT INTO folio (acct, accttype, code, descp, txtoregister, txtype, totalcomm) VALUES (5301, 1, 'B', 'Bar', 53020, 2, '20')");
			Assert.AreEqual(1, da.GetTransFolioListForAutoTransDA("5301", "1").Tables[0].Rows.Count);
			Assert.AreEqual("B", da.GetParamByTransGstAcctDA("5301", "1", "53010"));
			// what the folio passed on at posting counts against its cap
			Post(5301, 53010, "5301", 1002, "5", "C3", "B");
			// The 5 posted to folio B was passed on at posting, leaving 20 - 5 = 15 of the cap.
			// Asking for 18 returns "0" with the 15 left.
			string[] cap = da.GetAutoTransferTotalAmountDA("5301", "53010", "1", "B", "18", "C3");
			Assert.AreEqual("0", cap[0]);
			Assert.AreEqual(15m, Dec(cap[1]));
			// The automatic transfer moves the 25 bar charge posted before the folio row existed.
			// It arrives as the target's first item.
			int[] auto = da.JieZhangAutoTrTransferDA("5301", "53010", "1", "5301", "B", "C3", "u3", "m");
			Assert.AreEqual(1, auto[0]);
			Assert.AreEqual(25m, Dec(Items(5302)[0]["amount"]));
		}

		[Test]
		public void TransactionMaintenanceAndAudit()
		{
			Guest(5401, 54010, "5401", "Sun");
			Post(5401, 54010, "5401", 1001, "100", "C4");
			Post(5401, 54010, "5401", 1002, "20", "C4");
			Post(5401, 54010, "5401", 1002, "5", "C4");
			// s holds the serials of the 100, 20 and 5 charges in posting order.
			string[] s = Items(5401).Select(r => r["serial"].ToString()).ToArray();
			// Moves the 100 from folio A to folio B.
			Assert.AreEqual(1, da.RightMenuChangeFolioDA("5401", "54010", "1", "5401", "A", "B", "1", s[0], "", "", "", "m", "C4"));
			Assert.AreEqual(1, Items(5401, "B").Length);
			// Scribes the 20 charge, after which the clerk's scribe-or-cancel list holds two rows.
			Assert.AreEqual(1, da.RightMenuTransScribeDA("5401", "54010", "1", "5401", "A", s[1], "boss", "mistake", "", "", "", "m", "C4"));
			Assert.AreEqual(2, da.GetScribeOrCancleDA("C4").Tables[0].Rows.Count);
			// Writing off the 5 works once; the second attempt returns 0.
			Assert.AreEqual(1, da.RightMenuTransWriteOffDA("5401", "54010", "1", "5401", "A", s[2], "boss", "bad debt", "", "", "", "m", "C4"));
			Assert.AreEqual(0, da.RightMenuTransWriteOffDA("5401", "54010", "1", "5401", "A", s[2], "boss", "again", "", "", "", "m", "C4"));
			// a failed call (here a blank account) is reported, not taken for a refusal
			Assert.Throws<ApplicationException>(() => da.RightMenuTransWriteOffDA("", "54010", "1", "5401", "A", s[2], "boss", "again", "", "", "", "m", "C4"));
			// Sets the comment on the 100 item, which the audit detail shows in its first row.
			Assert.AreEqual(1, da.RightMenuTransUpdateCommentDA("5401", "54010", "1", "5401", "dinner", "", "V1", "", s[0], "m", "C4"));
			Assert.AreEqual(3, da.GetTransReferIsNullDA("C4").Tables[0].Rows.Count);

			// audit: the open item and both scribed rows are listed, the written-off one is not ('1110101')
			DataTable detail = da.GetClerkDetailDA(1, "", "2026-01-01", "", "C4", "0").Tables[0];
			Assert.AreEqual(3, detail.Rows.Count);
			Assert.AreEqual("dinner", detail.Rows[0]["comment"].ToString());
			// Type 2 with code 1002 is expected to total 0 for that code.
			DataTable byCode = da.GetClerkDetailDA(2, "1002", "", "", "C4", "0").Tables[0];
			Assert.AreEqual(0m, Dec(byCode.Rows[0]["amount"]));
			// Reassigns the 100 item to clerk C4N, so the detail for C4N holds just that row.
			da.ModifyTransClerkDA("C4", "u4", "C4N", s[0]);
			Assert.AreEqual(1, da.GetClerkDetailDA(1, "", "", "", "C4N", "0").Tables[0].Rows.Count);

			// Settles folio B, where the 100 item now sits, with 100. settled[1] is the receipt
			// number for the calls below.
			int[] settled = da.inCashierSettleDA("5401", "54010", "1", "5401", "B", "9000", "100", "", "", "0", "", "", "", "", "", "", "0", "C4", "u4");
			string receipt = settled[1].ToString();
			da.UpdateCommentByReceiptNoDA(receipt, "company pays");
			Assert.AreEqual("company pays", da.GetCommentByReceiptNoDA(receipt));
			da.ModifyHandReferForReceiptDA(receipt, "H-77");
			// The right password gives "1", and a wrong one gives "0".
			Assert.AreEqual("1", da.IfCorectPassWordDA("C4", "pw"));
			Assert.AreEqual("0", da.IfCorectPassWordDA("C4", "nope"));
			Assert.AreEqual("Audit", da.GetAuthorListDA("1").Tables[0].Rows[0]["name"].ToString());
			Assert.AreEqual("Wrong posting", da.GetCancelationReasonDA("1").Tables[0].Rows[0]["reason"].ToString());
			Assert.AreEqual("Wrong posting", da.GetCancelationReasonDA("").Tables[0].Rows[0]["reason"].ToString(), "an empty type lists every reason");
		}

		[Test]
		public void FoliosPostControlAndTemplates()
		{
			Guest(5501, 55010, "5501", "Zhao");
			// The first save creates folio B and returns 1, and the same save again returns 0.
			// With the update flag 1 (the last argument but one), the save rewrites the
			// description and returns 1.
			Assert.AreEqual(1, da.InsertOrUpdateFolioDA("5501", "1", "B", "Bar", "0", "0", "0", "0", "", "", "0", "", "C5", "m", 0, "55010"));
			Assert.AreEqual(0, da.InsertOrUpdateFolioDA("5501", "1", "B", "Bar", "0", "0", "0", "0", "", "", "0", "", "C5", "m", 0, "55010"));
			Assert.AreEqual(1, da.InsertOrUpdateFolioDA("5501", "1", "B", "Bar 2", "0", "0", "0", "0", "", "", "0", "", "C5", "m", 1, "55010"));
			Assert.AreEqual(1, da.IfExistFolioCodeByCodeDA("5501", "B"));
			// The folio description comes from Tables[0], while the items helper reads Tables[1].
			Assert.AreEqual("Bar 2", da.GetFolioItemForGstDA("5501", "55010", "1", "B").Tables[0].Rows[0]["descp"].ToString());
			Assert.AreEqual(2, da.GetFolioItemListDA().Tables[0].Rows.Count);
			Assert.AreEqual("B", da.GetFolioItemListByAcctDA("5501", "55010", "1", "1").Tables[0].Rows[0]["code"].ToString());
			// Lists the stay's folios other than A, which leaves B.
			Assert.AreEqual("B", da.GetFolioCodeByAcctNoneSelfDA("5501", "1", "A").Tables[0].Rows[0]["code"].ToString());
			// a folio with open items stays
			Post(5501, 55010, "5501", 1001, "10", "C5", "B");
			// The 10 posted to folio B keeps it from being deleted.
			Assert.AreEqual(0, da.DeleteGstFolioDA("5501", "1", "B", "C5", "m"));
			Assert.AreEqual(0, da.IsExistTransferRelationForFolioDA("5501", "1", "B"));

			// Saves the post control string and reads it back unchanged.
			Assert.AreEqual(1, da.SavePostCtrlForQiandanDA("5501", "55010", "1", "1010", "C5", "m"));
			Assert.AreEqual("1010", da.GetGstFolioPostCtrlDA("5501", "55010", "1"));
			// Two codes in the list give two detail rows under one control serial.
			Assert.AreEqual(1, da.QianDanSavePostCtrlDetailDA("5501", "55010", "1", "1001,1002", "500", "C5", "m"));
			DataTable comm = da.GetQianDanDetailQuerryDA("5501", "1", "55010").Tables[0];
			Assert.AreEqual(1, comm.Rows.Count);
			Assert.AreEqual(2, da.GetQianDanDetailListDA(comm.Rows[0]["ctrlserial"].ToString()).Tables[0].Rows.Count);
			// Deleting the control detail leaves no row for the stay.
			Assert.AreEqual(1, da.QianDanDeletePostCtrlDetailDA("5501", "55010", "1", "C5", "m"));
			Assert.AreEqual(0, da.GetQianDanDetailQuerryDA("5501", "1", "55010").Tables[0].Rows.Count);

			// One template, T1, was seeded. Its control string and folio detail are read back
			// through both the older calls and the newer ones, which also take the type.
			Assert.AreEqual(1, da.GetPostCtrlTemplateDA().Tables[0].Rows.Count);
			Assert.AreEqual("1100", da.GetPostCtrlArrayForTempleteDA("T1"));
			Assert.AreEqual("1100", da.GetPostCtrlArrayForTempleteNewDA("T1", "1"));
			Assert.AreEqual(1, da.GetPostCtrlTemplateNewDA("1").Tables[0].Rows.Count);
			Assert.AreEqual("1001", da.GetPostTemplateDetailFolioListByCodeDA("T1").Tables[0].Rows[0]["transcodelist"].ToString());
			Assert.AreEqual(1, da.GetPostTemplateDetailFolioListByCodeNewDA("T1", "1").Tables[0].Rows.Count);
			// Template T1 maps to folio B on this stay.
			Assert.AreEqual("B", da.GetFolioCodeByTempletAndAcctDA("5501", "1", "55010", "T1", "1").Tables[0].Rows[0]["code"].ToString());
		}

		[Test]
		public void GroupAccounts()
		{
			Account(5600, 2, "Tour 56");
			// The group's pay method, read back later in this test.
			Seed("UPDATE account SET paymethod = 'Cash' WHERE acct = 5600");
			Guest(5601, 56010, "5601", "Member One", 5600);
			Guest(5602, 56020, "5602", "Member Two", 5600);
			// Saves folio B on both member stays, with 5600 as the account their charges go to.
			Assert.AreEqual("1", da.GrpQianDanSaveFolioDA("5601,5602", "1", "B", "Bar", "0", "5600", "0", "0", "", "A", "1", "", "C6", "m", "56010,56020"));
			// the members' bar charges go to the group account
			string[] posted = Post(5601, 56010, "5601", 1002, "15", "C6", "B");
			Assert.AreEqual("1", posted[0]);
			// The posting result names the group account that took the charge.
			StringAssert.Contains("5600", posted[1]);
			// The 15 lands on the group account, and the member has nothing open.
			Assert.AreEqual(15m, Dec(Items(5600)[0]["amount"]));
			Assert.AreEqual(0, Items(5601).Length);

			// the newer call saves the folio only on the accounts of the group it names
			Assert.AreEqual("1", da.GrpQianDanSaveFolioNewDA("5600,5602", "1", "C", "Laundry", "0", "5600", "0", "0", "", "A", "1", "", "C6", "m", "0,56020", "5600"));
			// The group account itself gets no folio C, while member 5602 does.
			Assert.AreEqual(new[] { 0, 1 }, new[] { da.IfExistFolioCodeByCodeDA("5600", "C"), da.IfExistFolioCodeByCodeDA("5602", "C") });
			Assert.AreEqual("1", da.GrpQianDanSavePostCtrlDA("5601,5602", "56010,56020", "1", "0101", "C6", "m"));
			// Returns the first member's account, stay and post control string.
			CollectionAssert.AreEqual(new[] { "5601", "56010", "0101" }, da.GetTopGstFromGrpByGrpAcctDA("5600"));
			Assert.AreEqual(2, da.GetGstListByGrpAcctDA("5600").Tables[0].Rows.Count);
			Assert.AreEqual(2, da.GetCurGuestNumberInGrpDA("5600"));
			Assert.AreEqual(1, da.GetCurGuestNumberInGrpDA("5601"));
			Assert.AreEqual("1", da.GetGstIsInGrpDA("56010"));
			Assert.AreEqual("Cash", da.GetGstPayMethodOnGrpByGrpAcctDA("5600"));
			Assert.AreEqual(3, da.GetLianFangOrGrpListDA("5601", "1", "56010").Tables[0].Rows.Count);
			Assert.AreEqual(1, da.GetGrpProfileListDA("", "Tour 56", "", "", "", "", "", "1", "10", "", "0").Tables[0].Rows.Count);
			DataTable more = da.GetMoreGstProfileForHeZhangDA("", "Member", "", "", "", "", "Tour 56", "", "", "0", "56010").Tables[0];
			// Searching members by name leaves out the stay passed last, so only the other member
			// remains.
			Assert.AreEqual("56020", more.Rows.Cast<DataRow>().Single()["register"].ToString());
			// the group leaves only after its members and its open items
			Assert.AreEqual("0", da.GrpAcctCloseAccountDA("5600", "C6"));
		}

		[Test]
		public void GuestRoomAndUnitBillInfo()
		{
			Guest(5701, 57010, "5701", "Room Mate A");
			Guest(5702, 57020, "5701", "Room Mate B");
			// Two stays share room 5701.
			Assert.AreEqual(2, da.GetUnitGstNumberDA("5701", "57010"));
			// The list leaves out the stay that asks.
			Assert.AreEqual("57020", da.GetUnitGstListDA("5701", "57010").Tables[0].Rows.Cast<DataRow>().Single()["register"].ToString());
			Assert.AreEqual(2, da.GetUnitGstListInRoomDA("5701", "57010").Tables[0].Rows.Count);
			Assert.AreEqual(2, da.GetUnitGstByRoomNoDA("5701").Tables[0].Rows.Count);
			Assert.AreEqual(2, da.IfExistOtherOneInRoomDA("5701"));
			// sharing the rate needs the stays picked first
			Assert.AreNotEqual("", da.ModifyUnitRoomPriceDA("u7", "m", "C7", "1"));
			// Picks both stays for user u7, which the next call reads.
			Seed("INSERT INTO rsv_share_temp (userid, register) VALUES ('u7', @p0)", new object[] { 57010 }, new object[] { 57020 });
			// An empty string means the shared rate was saved. Before the pick, a non-empty
			// message came back.
			Assert.AreEqual("", da.ModifyUnitRoomPriceDA("u7", "m", "C7", "1"));
			Assert.AreEqual(2, da.GetUnitGstShareCountByRoomDA("5701"));
			Assert.AreEqual("1", da.GetUnitGstSharDA("5701"));

			Seed("INSERT INTO gstmsg (register, item, msg) VALUES (@p0, 'call', 'wake up 7:00')", new object[] { 57010 });
			// The first stay has one message and no borrowed item.
			Assert.AreEqual(1, da.IfExistGstMessageDA("57010"));
			Assert.AreEqual(0, da.IfExistGstBorrowDA("57010"));
			Assert.AreEqual("wake up 7:00", da.GetGstMessageDA("57010").Tables[0].Rows[0]["msg"].ToString());
			Seed("INSERT INTO gstborrow (register, item) VALUES (@p0, 'iron')", new object[] { 57020 });
			Assert.AreEqual("iron", da.GetGstBorrowDA("57020").Tables[0].Rows[0]["item"].ToString());
			Seed("UPDATE register SET consummark = 'VIP' WHERE register = @p0", new object[] { 57010 });
			Assert.AreEqual("VIP", da.GetGuestConsumMarkDA("57010"));
			Assert.AreEqual("Room Mate A", da.GetGstNameByAcctDA("5701", "1"));
			Assert.AreEqual("DLX", da.GetRoomTypeForReservationByRegisterDA("5701", "57010"));
			da.ModifyGstPackagesDA("BB", "57010");
			Assert.AreEqual("BB", da.GetGstPackagesFromReservationDA("57010"));
			// The account is not marked secret and is reported as "否".
			Assert.AreEqual("否", da.GetIfSecretAcctDA("5701"));
			// Sets the departure to the seeded hotel date, and the restore call below puts the
			// earlier departure back.
			da.ModifyGstDptDateDA("5701", "1", "57010");
			DataTable profile = da.GetGstProfileListDA("", "Room Mate", "5701", "", "", "", "", "", "1", "10", "", "5701").Tables[0];
			Assert.AreEqual(new DateTime(2026, 12, 13), Convert.ToDateTime(profile.Rows[0]["dptdate"]));
			da.ModifyGstDptDateRestoreDA("5701", "1", "57010", "2026-12-20");
			profile = da.GetGstProfileListDA("", "Room Mate", "5701", "", "", "", "", "", "1", "10", "", "5701").Tables[0];
			Assert.AreEqual(new DateTime(2026, 12, 20), Convert.ToDateTime(profile.Rows[0]["dptdate"]));
			// Four bytes, one of them above 127, must come back identical from the imagearray
			// column.
			byte[] image = { 1, 2, 3, 250 };
			da.InsertPhotoDA("5701", "1", "face", image, "4", "C7");
			CollectionAssert.AreEqual(image, (byte[])da.GetPhotoDA("5701", "1").Tables[0].Rows[0]["imagearray"]);

			Post(5701, 57010, "5701", 1001, "60", "C7");
			Post(5702, 57020, "5701", 1001, "40", "C7");
			Assert.AreEqual(1, da.InvoiceUnintDA("0", "5701", "57010", "5701").Tables[0].Rows.Count);
			// Unit invoice items for code 1001 over both stays on the hotel date give 60 and 40,
			// in that order.
			DataTable invoice = da.UnitInvoiceItemListDA("1001", "57010,57020", "2026-12-13", "2026-12-13").Tables[0];
			CollectionAssert.AreEqual(new[] { 60m, 40m }, invoice.Rows.Cast<DataRow>().Select(r => Dec(r["amount"])));
			Assert.AreEqual("1001", da.GetUnitBillBySerialDA("57010,57020").Tables[0].Rows.Cast<DataRow>().Single()["transcode"].ToString());
		}

		[Test]
		public void AccountFreezeAndSpecialAccounts()
		{
			Guest(5801, 58010, "5801", "Frozen");
			// Freezing works once; freezing again returns 0.
			Assert.AreEqual(1, da.AccountCloseDA("5801", "58010", "1", "5801", "m", "C8"));
			Assert.AreEqual(0, da.AccountCloseDA("5801", "58010", "1", "5801", "m", "C8"));
			// a frozen account takes no posting
			Assert.AreEqual("0", Post(5801, 58010, "5801", 1001, "10", "C8")[0]);
			// Unfreezing lets the same posting go through.
			Assert.AreEqual(1, da.AccountFreeDA("5801", "58010", "1", "5801", "m", "C8"));
			Assert.AreEqual("1", Post(5801, 58010, "5801", 1001, "10", "C8")[0]);

			Account(5802, 3, "Front Desk");
			Account(5803, 3, "Front Desk Two");
			// Both special accounts share tano TA58, which the list's first filter matches.
			Seed("UPDATE account SET tano = 'TA58' WHERE acct IN (5802, 5803)");
			// Filters are tano only, top "0" and nopost "0", with page 1 of ten rows.
			DataTable list = da.GetSpecialListDA("TA58", "", "", "", "", "", "", "", "", "0", "0", "1", "10").Tables[0];
			Assert.AreEqual(2, list.Rows.Count);
			// Page 2 with one row per page gives the second account.
			Assert.AreEqual(1, da.GetSpecialListDA("TA58", "", "", "", "", "", "", "", "", "0", "0", "2", "1").Tables[0].Rows.Count);
			Assert.AreEqual("1", da.SpecialAcctFrozeOrDefrozeDA("5802", "C8", "m"));
			Assert.AreEqual("1", da.SpecialAcctCancelOrResumeDA("5802", "C8", "m"));
			DataRow row = da.GetSpecialListDA("TA58", "", "", "", "", "", "5802", "", "", "0", "0", "1", "10").Tables[0].Rows[0];
			// The frozen and spstatus columns both read "1" after the two calls.
			Assert.AreEqual(new[] { "1", "1" }, new[] { row["frozen"].ToString(), row["spstatus"].ToString() });
			// Posts a charge to special account 5803 with stay 0 and account type "3".
			Post(5803, 0, "", 1001, "10", "C8", "A", "3");
			// The account with a posting can be neither cancelled nor deleted, while the one
			// without can be both.
			Assert.AreEqual(0, da.SetCancleForSpecialAcctDA("5803", "C8"));
			Assert.AreEqual(1, da.SetCancleForSpecialAcctDA("5802", "C8"));
			Assert.AreEqual("0", da.SpecialAcctDeleteDA("5803", "C8", "m"));
			Assert.AreEqual("1", da.SpecialAcctDeleteDA("5802", "C8", "m"));
			Assert.AreEqual("Company", da.GetSpecialAcctTypeDA().Tables[0].Rows[0]["descp"].ToString());
		}

		[Test]
		public void MemberAndStoredValueCards()
		{
			// "1" for the right password, "2" for a wrong one, and "3" for the card on the bad
			// list.
			Assert.AreEqual("1", da.GetMemberCardIfExistDA("M1", "123"));
			Assert.AreEqual("2", da.GetMemberCardIfExistDA("M1", "000"));
			Assert.AreEqual("3", da.GetMemberCardIfExistDA("M9", "999"));
			CollectionAssert.AreEqual(new[] { "1", "M1" }, da.GetMemberCardIfExistByCompanyDA("ACME", "123"));
			CollectionAssert.AreEqual(new[] { "Zhou", "CARD1" }, da.GetMemberCardNameDA("M1", "123"));
			Assert.AreEqual(1, da.IfExistInBadNoFormDA("CARD9"));

			Guest(5901, 59010, "5901", "Card Holder");
			Seed("UPDATE account SET memcardno = 'CARD1' WHERE acct = 5901");
			Assert.AreEqual("CARD1", da.GetMemberCardNoDA("5901", "1"));
			Assert.AreEqual("CARD1", da.GetGstMemCardNoDA("5901"));
			Post(5901, 59010, "5901", 1001, "100", "C9");
			Post(5901, 59010, "5901", 1002, "50", "C9");
			// Serials of the 100 and 50 charges, joined with commas.
			string both = string.Join(",", Items(5901).Select(r => r["serial"]));
			// A 0.9 rate on 150 gives a discount of 15.
			Assert.AreEqual(15m, Dec(da.InsertYKTTransDiscount_GetAmountBySerialDA("9300", "0.9", both)));
			// 150 of charges earn the voucher for 100, not the one for 500
			Assert.AreEqual(10m, Dec(da.GetTransGiftDA("5901", "1", "59010", "1001", "A").Tables[0].Rows.Cast<DataRow>().Single()["face"]));
			Assert.AreEqual(1, da.GetTransGiftBySerialDA("1001", both).Tables[0].Rows.Count);
			Assert.AreEqual(15m, Dec(da.InsertYKTTransDiscount_GetDiscountAmountDA("5901", "1", "59010", "0.9", "9300", "A")));
			// Writes that 15 discount for the card's folio.
			da.InsertYKTTransDiscountDA("5901", "1", "59010", "0.9", "9300", "CARD1", "A");
			Assert.AreEqual(1, da.GetIfExistDebitTransForYKTDA("5901", "1", "59010"));
			// the card pays the rest (135) of the folio
			string[] paid = da.inCashierTransferToMemberDA("5901", "59010", "1", "5901", "A", "0", "9200", "0", "CARD1", "card", "0", "",
				"", "", "", "C9", "u9", "m");
			Assert.AreEqual("1", paid[0]);
			// The card paid 150 - 15 = 135, so its balance falls from 500 to 365.
			Assert.AreEqual(365m, Dec(da.GetMemberCardBalanceDA("M1", "123")));
			Assert.AreEqual(0, Items(5901).Length);
			// Four rows: the two charges, the discount and the card payment.
			Assert.AreEqual(4, da.GetTransListByReceiptNoDA(paid[1]).Tables[0].Rows.Count);
			Assert.AreEqual("1", da.inCashierYKTToMemPointDA("5901", "59010", "1", "5901", paid[1], "CARD1", "C9", "u9", "m"));
			da.UpDateReceiptYKTCardNoDA(paid[1], "CARD1", "0");
			Assert.AreEqual("CARD1", da.GetMemCardInforByInvoiceDA(paid[1]).Tables[0].Rows[0]["yktcardno"].ToString());
			Assert.AreEqual("CARD1", da.GetYKTTypeByInvoiceDA(paid[1]).Tables[0].Rows[0]["cardno"].ToString());
			// Picks the card payment row by its code 9200.
			string payment = da.GetTransListByReceiptNoDA(paid[1]).Tables[0].Rows.Cast<DataRow>()
				.Single(r => r["transcode"].ToString() == "9200")["serial"].ToString();
			Assert.AreEqual(payment, da.GetCancelReceiptYKTSerialDA(paid[1], "CARD1", "0"));
			// taking the card payment back refunds the card and opens the items again
			da.CancelYKTTransDA(paid[1], "CARD1");
			// The card is back at 500, and the two charges and the discount are open again.
			Assert.AreEqual(500m, Dec(da.GetMemberCardBalanceDA("M1", "123")));
			Assert.AreEqual(3, Items(5901).Length);

			// Saves 200 onto the card, taking it from 500 to 700, and returns the new serial.
			// Cancelling by that serial takes the 200 off again.
			string serial = da.InsertTransSaveAmountDA("5901", "1", "59010", "200", "CARD1", "A", "C9");
			Assert.AreEqual(200m, Dec(da.GetTransYKTSaveAmountDA(serial)));
			Assert.AreEqual(700m, Dec(da.GetMemberCardBalanceDA("M1", "123")));
			da.CancelReceiptTransYKTBySerialDA(serial, "1");
			Assert.AreEqual(500m, Dec(da.GetMemberCardBalanceDA("M1", "123")));
			// a gift goes onto the card without charging the guest
			da.InsertTransByMemGiftDA("5901", "1", "59010", "1001", "10", "CARD1", "A");
			// The gift of 10 raises the balance to 510, while the folio keeps its three items.
			Assert.AreEqual(510m, Dec(da.GetMemberCardBalanceDA("M1", "123")));
			Assert.AreEqual(3, Items(5901).Length);
			// A 0.9 rate on the first item, the 100 charge, writes a discount of -10.
			DataRow discount = da.InsertTransDiscountBySerialDA("9300", "0.9", "CARD1", Items(5901)[0]["serial"].ToString()).Tables[0].Rows[0];
			Assert.AreEqual(-10m, Dec(discount["amount"]));
			Assert.AreEqual(1, da.GetIfExistDebittransForYKTBySerialDA(discount["serial"].ToString()));
			// Sets the balance to 480 against the card payment's receipt, and the balance read
			// confirms it.
			da.UpdateTransYKTCardNoIfIsYKTDA("CARD1", paid[1], "480", "0", "0", "7", "1");
			Assert.AreEqual(480m, Dec(da.GetMemberCardBalanceDA("M1", "123")));
		}

		[Test]
		public void RecordLocks()
		{
			da.InsertSdpLockDA("K1", "folio", "u1", "acct", "10.0.0.1");
			// The existing lock is reported as its holder and the holder's address, joined by "在".
			Assert.AreEqual("u1在10.0.0.1", da.IfExistSdpLockDA("K1", "folio", "acct"));
			// From the holder's own address the lock is seen as local, "1".
			Assert.AreEqual("1", da.IfExistSdpLockLocalhostDA("K1", "folio", "acct", "10.0.0.1"));
			// Another user is refused with "0" and a message naming the holder.
			CollectionAssert.AreEqual(new[] { "0", "locked by u1" }, da.InsertSdpLockNewDA("K1", "folio", "u2", "acct", "10.0.0.2"));
			// only the holder's own release frees a lock through the newer call
			da.DeltetSdpLockNewDA("K1", "folio", "u2", "acct", "10.0.0.2");
			Assert.AreNotEqual("", da.IfExistSdpLockDA("K1", "folio", "acct"));
			// The older delete removes the lock whoever holds it.
			da.DeleteSpdLockDA("K1", "folio", "acct");
			Assert.AreEqual("", da.IfExistSdpLockDA("K1", "folio", "acct"));
			// With the lock gone, the second user gets it with no message.
			CollectionAssert.AreEqual(new[] { "1", "" }, da.InsertSdpLockNewDA("K1", "folio", "u2", "acct", "10.0.0.2"));
			da.DeltetSdpLockNewDA("K1", "folio", "u2", "acct", "10.0.0.2");
			Assert.AreEqual("", da.IfExistSdpLockDA("K1", "folio", "acct"));
		}

		[Test]
		public void SystemInfoFastSearchAndPrintTemp()
		{
			Assert.AreEqual("2026-12-13", da.GetHotelDateDA());
			// The server clock, parsed with the invariant culture, must be within five minutes of
			// the test machine's clock.
			Assert.Less(Math.Abs((DateTime.Parse(da.GetSqlServerTimeDA(), CultureInfo.InvariantCulture) - DateTime.Now).TotalMinutes), 5);
			Assert.AreEqual("1000", da.GetCodeValueFromSystemInforDA("RmFeeCode"));
			Assert.AreEqual("1900", da.GetValueFromSystemInforDA("SaveAmountCode"));
			Assert.AreEqual("Name", da.GetTitleFastSearchMenuDA().Tables[0].Rows[0]["title"].ToString());
			Account(5990, 1, "Fast Search Guest");
			// Part of the account name finds that account as the first row.
			Assert.AreEqual("5990", da.GetAcctListByFastSearchMenuDA("Fast Search", "1", "10").Tables[0].Rows[0]["acct"].ToString());
			da.InserttmpSelPrintDA("C10", "u10", "1,2,3");
			// The second selection replaces the first for the same clerk and user.
			da.InserttmpSelPrintDA("C10", "u10", "4,5");
			Assert.AreEqual("4,5", da.SelecttmpSelPrintDA("C10", "u10"));
			da.DeletetmpSelPrintDA("C10", "u10");
			// no selection left: the scalar call finds no row
			Assert.Throws<ApplicationException>(() => da.SelecttmpSelPrintDA("C10", "u10"));
		}

		[Test]
		public void ProcedureErrorReachesCallerAsApplicationException()
		{
			da.InsertSdpLockDA("K2", "folio", "u1", "acct", "10.0.0.1");
			// A second user locking the same key makes the procedure raise an error.
			ApplicationException e = Assert.Throws<ApplicationException>(() => da.InsertSdpLockDA("K2", "folio", "u2", "acct", "10.0.0.2"));
			StringAssert.Contains("locked by another user", e.Message);
			// The message holds the procedure's text and, through ex.ToString(), the original
			// exception's type name.
			StringAssert.Contains("SqlException", e.Message);
		}
	}
}
