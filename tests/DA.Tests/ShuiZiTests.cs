/*
 * Exercises the ShuiZi data-access classes against the SQL Server named by
 * DA.AppConfig.DBConnectionString. Each test writes rows through a class's insert, update or
 * delete, then reads them back through its select methods and compares one trimmed column with an
 * expected list. Seed fills tables that the tested classes are not used to write, with
 * parameterized SQL. Each test uses its own range of station codes or keys, so rows left by other
 * tests don't match its queries. Several expectations rely on the order in which the server
 * returns rows.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MelmeRix.Common.Data.ShuiZi;
using MelmeRix.DA.ShuiZi;
using NUnit.Framework;

namespace DA.Tests
{
	// The water-quality classes against the schema 001_DA/schema/ShuiZi.sql in the stand-in server.
	[TestFixture]
	public class ShuiZiTests
	{
		// Reads one column of every row, trimmed, and closes the reader.
		static List<string> Col(SqlDataReader r, string col)
		{
			// Trim removes leading and trailing spaces, so a padded column still equals the
			// expected text; using (r) disposes the reader after the loop, so the caller must not
			// read it again.
			List<string> values = new List<string>();
			using (r)
				while (r.Read())
					values.Add(r[col].ToString().Trim());
			return values;
		}

		/// <summary>
		/// Reads only the first table of the DataSet, in row order.
		/// </summary>
		static List<string> Col(DataSet ds, string col)
		{
			return ds.Tables[0].Rows.Cast<DataRow>().Select(row => row[col].ToString().Trim()).ToList();
		}

		// Seeds rows of a table that no procedure writes, with parameters @p0, @p1, ...
		static void Seed(string sql, params object[][] rows)
		{
			// One connection serves all rows; each row gets a fresh command, so parameters from
			// one row never carry into the next.
			using (SqlConnection con = new SqlConnection(global::DA.AppConfig.DBConnectionString))
			{
				con.Open();
				foreach (object[] values in rows)
					using (SqlCommand cmd = new SqlCommand(sql, con))
					{
						// Parameter i is named @p plus i, so placeholders must match array
						// positions: for { "P01", "XJ_PUMP", "pressure" }, @p0 is P01 and @p2 is
						// pressure. Values shared by every row can be written literally in the SQL
						// instead.
						for (int i = 0; i < values.Length; i++)
							cmd.Parameters.AddWithValue("@p" + i, values[i]);
						cmd.ExecuteNonQuery();
					}
			}
		}

		/// <summary>
		/// Every field except STCD, STNM, MSUNIT, BNNM and SUBNM is fixed, so these five are what
		/// vary between stations in the tests.
		/// </summary>
		static Wq_Stinfo_bData Station(string stcd, string stnm, string msunit, string bnnm, string subnm)
		{
			return new Wq_Stinfo_bData { STCD = stcd, STNM = stnm, STLVL = "1", MNFRQ = 12, ATST = 350.5, MSUNIT = msunit,
				FNDYM = "198501", NT = "note", STADDR = "addr", ADCD = "110000", MUNIT = "bureau", RVNM = "river",
				ESLO = "1163000", NTLA = "395500", BNNM = bnnm, SUBNM = subnm };
		}

		[Test]
		public void StationMasterData()
		{
			Wq_stinfo_bDB db = new Wq_stinfo_bDB();
			// insert returns the affected row count, 1 per new station.
			Assert.AreEqual(1, db.insert(Station("10000001", "North", "U1", "B1", "S1")));
			Assert.AreEqual(1, db.insert(Station("10000002", "South", "U1", "B1", "S2")));
			Assert.AreEqual(1, db.insert(Station("10000003", "East", "U2", "B1", "S1")));
			// The update is keyed by STCD: reading 10000002 back later shows the new name and
			// MNFRQ 24.
			Wq_Stinfo_bData changed = Station("10000002", "South Bridge", "U1", "B1", "S2");
			changed.MNFRQ = 24;
			Assert.AreEqual(1, db.update(changed));

			// 10000003 has unit U2, so only the two U1 stations match; this overload returns a
			// DataSet, the others a reader.
			DataSet ds = db.SelectByMsUnit("U1");
			CollectionAssert.AreEqual(new[] { "10000001", "10000002" }, Col(ds, "STCD"));
			CollectionAssert.AreEqual(new[] { "North", "South Bridge" }, Col(db.SelectAllByMsUnit("U1"), "STNM"));
			// Narrowing by B1 and S2 as well leaves only 10000002, since 10000001 is in S1.
			CollectionAssert.AreEqual(new[] { "10000002" }, Col(db.SelectAllByMsUnit("U1", "B1", "S2"), "STCD"));
			using (SqlDataReader r = db.SelectAllByStcd("10000002"))
			{
				Assert.IsTrue(r.Read());
				// MNFRQ comes back as the double 24.0 although it was set as 24.
				Assert.AreEqual(24.0, r["MNFRQ"]);
				Assert.AreEqual(350.5, r["ATST"]);
				Assert.AreEqual("1163000", r["ESLO"].ToString().Trim());
				// A second Read returning false shows SelectAllByStcd gives exactly one row for
				// the code.
				Assert.IsFalse(r.Read());
			}
			CollectionAssert.AreEqual(new[] { "10000003" }, Col(db.SelectStcdByStcd("10000003"), "STCD"));
			// An unknown code gives an empty result, not an error.
			CollectionAssert.IsEmpty(Col(db.SelectStcdByStcd("19999999"), "STCD"));
		}

		[Test]
		public void StationHydrologyInfoAndStationType()
		{
			WQ_SWINFO_BDB db = new WQ_SWINFO_BDB();
			foreach (string stcd in new[] { "20000001", "20000002" })
				Assert.AreEqual(1, db.insert(new WQ_SWINFO_BData { STCD = stcd, SWTP = "1", DSFR = "up " + stcd, FD = "85",
					EVLN = "100", EVAR = "2000", EVCB = "yellow", MNRC = "level,flow", STFN = "fn" }));
			// The update replaces the fields of 20000002 only; 20000001 keeps "up 20000001",
			// checked next.
			Assert.AreEqual(1, db.update(new WQ_SWINFO_BData { STCD = "20000002", SWTP = "2", DSFR = "moved", FD = "56",
				EVLN = "101", EVAR = "2100", EVCB = "wusong", MNRC = "flow", STFN = "fn2" }));
			CollectionAssert.AreEqual(new[] { "up 20000001" }, Col(db.SelectByStcd("20000001"), "DSFR"));
			using (SqlDataReader r = db.SelectByStcd("20000002"))
			{
				Assert.IsTrue(r.Read());
				// Joining four columns into one string checks them all in a single assertion.
				Assert.AreEqual("moved|56|wusong|2", r["DSFR"] + "|" + r["FD"] + "|" + r["EVCB"] + "|" + r["SWTP"]);
			}

			Sttype_bDB types = new Sttype_bDB();
			Assert.AreEqual(1, types.insert(new Sttype_bData { stcd = "20000001", sttype = "WQ", stdate = "2006-01-01",
				part = "1", part1 = "0", opman = "op", sdate = "2006-01-02" }));
			Assert.AreEqual(1, types.insert(new Sttype_bData { stcd = "20000001", sttype = "SW", stdate = "2007-01-01",
				part = "0", part1 = "1", opman = "op", sdate = "2007-01-02" }));
			// sqlText runs the given SQL as is; ordering by stdate puts WQ (2006) before SW
			// (2007).
			CollectionAssert.AreEqual(new[] { "WQ", "SW" },
				Col(new Inspect_BDB().sqlText("SELECT sttype FROM Sttype_b WHERE stcd = '20000001' ORDER BY stdate"), "sttype"));
		}

		[Test]
		public void DailyWaterLevelAndFlow()
		{
			Wq_ZQ_DDB db = new Wq_ZQ_DDB();
			// 120 days of 2006 (January to April) and one day of 2007; the update procedure adds missing days
			System.DateTime day = new System.DateTime(2006, 1, 1);
			// Day i gets Z = 10 + i and Q = 100 + i, so 2006-01-04 (i = 3) holds Z 13 and Q 103.
			for (int i = 0; i < 120; i++)
				Assert.AreEqual(1, db.update(new WQ_ZQ_DData { STCD = "30000001", GETM = day.AddDays(i).ToString("yyyy-MM-dd"),
					Z = (10 + i).ToString(), Q = (100 + i).ToString(), S = "0" }));
			// The one 2007 row must stay out of the 2006 queries below and be the only answer for
			// 2007.
			Assert.AreEqual(1, db.update(new WQ_ZQ_DData { STCD = "30000001", GETM = "2007-01-01", Z = "9", Q = "9", S = "9" }));
			// Updating an existing day replaces its values: 2006-01-02 becomes Z 55.5 and Q 555.
			Assert.AreEqual(1, db.update(new WQ_ZQ_DData { STCD = "30000001", GETM = "2006-01-02", Z = "55.5", Q = "555", S = "1" }));
			// Removing 2006-01-03 leaves 119 of the 120 days, so the first Z values read 10, 55.5,
			// 13.
			Assert.AreEqual(1, db.delete(new WQ_ZQ_DData { STCD = "30000001", GETM = "2006-01-03" }));

			// For a 2006 date the result holds all 119 rows of 2006 in date order, without the
			// 2007 row.
			List<string> z = Col(db.SelectByStcdAndGETM("30000001", "2006-01-01"), "Z");
			Assert.AreEqual(119, z.Count);
			CollectionAssert.AreEqual(new[] { "10", "55.5", "13" }, z.Take(3));
			// Even with 2006-06-30 the rows start at 2006-01-01, so dates before the argument are
			// included; 2007-05-01 yields only the 2007 row.
			CollectionAssert.AreEqual(new[] { "100", "555", "103" }, Col(db.SelectZQByStcdAndGETM("30000001", "2006-06-30"), "Q").Take(3));
			CollectionAssert.AreEqual(new[] { "9" }, Col(db.SelectZQByStcdAndGETM("30000001", "2007-05-01"), "Z"));

			// One entry per row, not per month: 119 values whose distinct members are 1 to 4,
			// without leading zeros.
			string[] months = db.SelectMonthByStcdAndGETM("30000001", "2006-01-01");
			Assert.AreEqual(119, months.Length);
			CollectionAssert.AreEqual(new[] { "1", "2", "3", "4" }, months.Distinct());
		}

		[Test]
		public void WaterQualityEvaluation()
		{
			WQ_STER_EDB db = new WQ_STER_EDB();
			foreach (string evt in new[] { "2006", "2007" })
				Assert.AreEqual(1, db.insert(new WQ_STER_EData { STCD = "40000001", EVT = evt, EVMTD = "01", EVP = "year",
					AVGZ = "12.5", AVGQ = "300", WQC = "2", ZYCBXM = "" }));
			// Keyed by STCD and EVT, this touches only 2007; EVMTD and EVP are not set here, yet
			// the check below still finds "01" and "year".
			Assert.AreEqual(1, db.update(new WQ_STER_EData { STCD = "40000001", EVT = "2007", AVGZ = "13", AVGQ = "310", WQC = "4", ZYCBXM = "NH3-N,COD" }));
			using (SqlDataReader r = db.selectByStcdAndEvt("40000001", "2007"))
			{
				Assert.IsTrue(r.Read());
				Assert.AreEqual("13|310|4|NH3-N,COD|01|year", r["AVGZ"] + "|" + r["AVGQ"] + "|" + r["WQC"] + "|"
					+ r["ZYCBXM"].ToString().Trim() + "|" + r["EVMTD"] + "|" + r["EVP"]);
			}
			// The 2006 row keeps its inserted WQC of 2.
			CollectionAssert.AreEqual(new[] { "2" }, Col(db.selectByStcdAndEvt("40000001", "2006"), "WQC"));

			// @p0 to @p4 fill ITABB, FLDCD, FLDNM, ZDBZ and WQGRD; GRD1 to GRD5 are the same
			// literals for every row.
			Seed("INSERT INTO WQ_EVGR_E (ITABB, FLDCD, FLDNM, ZDBZ, WQGRD, GRD1, GRD2, GRD3, GRD4, GRD5) VALUES (@p0, @p1, @p2, @p3, @p4, '7.5', '6', '5', '3', '2')",
				new object[] { "WQ_PHY", "DOX", "dissolved oxygen", "1", "1" },
				new object[] { "WQ_PHY", "PH", "pH", "0", "1" },
				new object[] { "WQ_PHY", "WT", "water temperature", "1", "0" },
				new object[] { "WQ_MET", "CU", "copper", "1", "1" });
			WQ_EVGR_EDB grades = new WQ_EVGR_EDB();
			Assert.AreEqual(4, Col(grades.select(), "FLDCD").Count);
			// ZDBZ "1" within WQ_PHY gives DOX and WT; CU also has ZDBZ 1 but belongs to WQ_MET.
			CollectionAssert.AreEqual(new[] { "DOX", "WT" }, Col(grades.selectByItabbAndZdbz("WQ_PHY", "1"), "FLDCD"));
			// Filtering on WQGRD "1" instead gives DOX and PH, since WT has WQGRD 0.
			CollectionAssert.AreEqual(new[] { "DOX", "PH" }, Col(grades.selectByItabbAndWqgrd("WQ_PHY", "1"), "FLDCD"));
		}

		[Test]
		public void Inspections()
		{
			Seed("INSERT INTO InspectTable_B (tablename, tabletitle) VALUES (@p0, @p1)",
				new object[] { "XJ_PUMP", "pumps" }, new object[] { "XJ_ROOM", "station room" });
			Seed("INSERT INTO Inspect_B (ID_Code, tablename, itemname) VALUES (@p0, @p1, @p2)",
				new object[] { "P01", "XJ_PUMP", "pressure" }, new object[] { "P02", "XJ_PUMP", "noise" },
				new object[] { "R01", "XJ_ROOM", "temperature" });
			CollectionAssert.AreEqual(new[] { "XJ_PUMP", "XJ_ROOM" }, Col(new InspectTable_BDB().select(), "tablename"));
			Inspect_BDB items = new Inspect_BDB();
			CollectionAssert.AreEqual(new[] { "P01", "P02" }, Col(items.selectByTablename("XJ_PUMP"), "ID_Code"));
			CollectionAssert.AreEqual(new[] { "temperature" }, Col(items.selectByIDCode("R01"), "itemname"));
			// Update runs the given SQL statement and returns the rows it affected.
			Assert.AreEqual(1, items.Update("UPDATE Inspect_B SET itemname = 'vibration' WHERE ID_Code = 'P02'"));
			CollectionAssert.AreEqual(new[] { "pressure", "vibration" },
				Col(items.sqlText("SELECT itemname FROM Inspect_B WHERE tablename = 'XJ_PUMP' ORDER BY ID_Code"), "itemname"));

			InspectSetDB sets = new InspectSetDB();
			// Each insert links one inspection item code to the station.
			Assert.AreEqual(1, sets.insert(new InspectSetData { stcd = "50000001", InspectSetCode = "P01" }));
			Assert.AreEqual(1, sets.insert(new InspectSetData { stcd = "50000001", InspectSetCode = "R01" }));
			CollectionAssert.AreEqual(new[] { "P01", "R01" }, Col(sets.selectByStcd("50000001"), "InspectSetCode"));
			CollectionAssert.AreEqual(new[] { "R01" }, Col(sets.selectByStcdAndInspectSetCode("50000001", "R01"), "InspectSetCode"));
			// P02 exists as an item but was never linked to 50000001, so nothing comes back.
			CollectionAssert.IsEmpty(Col(sets.selectByStcdAndInspectSetCode("50000001", "P02"), "InspectSetCode"));
		}

		[Test]
		public void LookupLists()
		{
			Seed("INSERT INTO province_b (province_c, province_name) VALUES (@p0, @p1)", new object[] { "11", "Beijing" }, new object[] { "32", "Jiangsu" });
			Seed("INSERT INTO City_b (city_c, city_name, province_c) VALUES (@p0, @p1, @p2)",
				new object[] { "3201", "Nanjing", "32" }, new object[] { "3202", "Wuxi", "32" }, new object[] { "1101", "Dongcheng", "11" });
			Seed("INSERT INTO Bnnm_b (bnnm) VALUES (@p0)", new object[] { "Huai" }, new object[] { "Yangtze" });
			Seed("INSERT INTO Rvnm_b (rvnm, bnnm) VALUES (@p0, @p1)",
				new object[] { "Han", "Yangtze" }, new object[] { "Min", "Yangtze" }, new object[] { "Ying", "Huai" });
			Seed("INSERT INTO Subnm_b (subnm, bnnm) VALUES (@p0, @p1)",
				new object[] { "Lower", "Yangtze" }, new object[] { "Upper", "Yangtze" }, new object[] { "Middle", "Huai" });
			Seed("INSERT INTO Stlvl_b (stlvl, stlvlnm) VALUES (@p0, @p1)", new object[] { "1", "national" }, new object[] { "2", "provincial" });
			Seed("INSERT INTO Wq_ad_b (ADCD, ADNM) VALUES (@p0, @p1)", new object[] { "110000", "Beijing" }, new object[] { "320000", "Jiangsu" });
			Seed("INSERT INTO Year_name (year_name) VALUES (@p0)", new object[] { "2006" }, new object[] { "2007" });

			CollectionAssert.AreEqual(new[] { "Beijing", "Jiangsu" }, Col(new Province_bDB().select(), "province_name"));
			// Only province 32's cities come back; Dongcheng belongs to 11.
			CollectionAssert.AreEqual(new[] { "Nanjing", "Wuxi" }, Col(new City_bDB().SelectByProvince_c("32"), "city_name"));
			CollectionAssert.AreEqual(new[] { "Huai", "Yangtze" }, Col(new Bnnm_bDB().select(), "bnnm"));
			// Ying belongs to Huai, so the Yangtze filter leaves Han and Min.
			CollectionAssert.AreEqual(new[] { "Han", "Min" }, Col(new Rvnm_bDB().SelectByBnnm("Yangtze"), "rvnm"));
			// Lower and Upper are inserted in alphabetical order too, so this check can't tell
			// insertion order from sorting.
			CollectionAssert.AreEqual(new[] { "Lower", "Upper" }, Col(new Subnm_bDB().SelectByBnnm("Yangtze"), "subnm"));
			CollectionAssert.AreEqual(new[] { "national", "provincial" }, Col(new Stlvl_bDB().select(), "stlvlnm"));
			CollectionAssert.AreEqual(new[] { "110000", "320000" }, Col(new Wq_ad_bDB().select(), "ADCD"));
			CollectionAssert.AreEqual(new[] { "2006", "2007" }, Col(new Year_nameDB().Select(), "year_name"));
		}

		[Test]
		public void EmployeeDutyPosts()
		{
			ShuiZiEmpDB db = new ShuiZiEmpDB();
			// No ID is given; the row's ID is assigned on insert and read back through
			// selectByDepID.
			Assert.AreEqual(1, db.insert(new EmpData { empID = 1, depID = 70, fcxm = "pH", zynx = "5", jcgw = "sampling", zcxm = "engineer" }));
			Assert.AreEqual(1, db.insert(new EmpData { empID = 2, depID = 70, fcxm = "COD", zynx = "3", jcgw = "lab", zcxm = "technician" }));
			Assert.AreEqual(1, db.insert(new EmpData { empID = 3, depID = 71, fcxm = "DO", zynx = "1", jcgw = "field", zcxm = "assistant" }));
			// Department 71's row stays out, leaving two IDs.
			List<string> ids = Col(db.selectByDepID(70), "ID");
			Assert.AreEqual(2, ids.Count);

			// ids[0] is taken as employee 1 and ids[1] as employee 2, which holds only if rows
			// come back in insertion order; the final check relies on the same order.
			int second = int.Parse(ids[1]);
			// The update is keyed by ID and passes every field again, changing zynx and jcgw.
			Assert.AreEqual(1, db.update(new EmpData { ID = second, empID = 2, depID = 70, fcxm = "COD", zynx = "4", jcgw = "head of lab", zcxm = "engineer" }));
			CollectionAssert.AreEqual(new[] { "head of lab" }, Col(db.selectByID(second), "jcgw"));
			// delete takes the ID and returns the affected row count.
			Assert.AreEqual(1, db.delete(int.Parse(ids[0])));
			CollectionAssert.AreEqual(new[] { "2" }, Col(db.selectByDepID(70), "empID"));
			CollectionAssert.AreEqual(new[] { "3" }, Col(db.selectByDepID(71), "empID"));
		}

		[Test]
		public void EquipmentCheckups()
		{
			EquipmentCheckupDB db = new EquipmentCheckupDB();
			foreach (int id in new[] { 801, 802 })
				Assert.AreEqual(1, db.insert(new EquipmentCheckupData { assetsID = id, equipmentCheckupMan = "man" + id,
					equipmentCheckupUnit = "metrology", equipmentCheckupCycle = "12", equipmentCheckupDate = "2006-05-01" }));
			// The update is keyed by assetsID and leaves 801 unchanged, checked next.
			Assert.AreEqual(1, db.update(new EquipmentCheckupData { assetsID = 802, equipmentCheckupMan = "other",
				equipmentCheckupUnit = "vendor", equipmentCheckupCycle = "6", equipmentCheckupDate = "2006-11-01" }));
			CollectionAssert.AreEqual(new[] { "man801" }, Col(db.selectByAssetsID(801), "equipmentCheckupMan"));
			using (SqlDataReader r = db.selectByAssetsID(802))
			{
				Assert.IsTrue(r.Read());
				Assert.AreEqual("other|vendor|6|2006-11-01", r["equipmentCheckupMan"] + "|" + r["equipmentCheckupUnit"] + "|"
					+ r["equipmentCheckupCycle"] + "|" + r["equipmentCheckupDate"]);
			}
			// delete takes the assetsID; afterwards 801 gives no rows.
			Assert.AreEqual(1, db.delete(801));
			CollectionAssert.IsEmpty(Col(db.selectByAssetsID(801), "equipmentCheckupMan"));
			// fields left unset go as default parameters: the columns stay NULL
			Assert.AreEqual(1, db.insert(new EquipmentCheckupData { assetsID = 803 }));
			using (SqlDataReader r = db.selectByAssetsID(803))
				Assert.IsTrue(r.Read() && r["equipmentCheckupMan"] is System.DBNull);
		}

		[Test]
		public void FailingProcedureReachesCaller()
		{
			Assert.AreEqual(1, new Wq_stinfo_bDB().insert(Station("90000001", "Dup", "U9", "B9", "S9")));
			// A second insert with the same STCD fails inside the procedure, and the SqlException
			// reaches the caller without being wrapped.
			Assert.Throws<SqlException>(() => new Wq_stinfo_bDB().insert(Station("90000001", "Dup again", "U9", "B9", "S9")));
			// The failed insert leaves the first row as it was.
			CollectionAssert.AreEqual(new[] { "Dup" }, Col(new Wq_stinfo_bDB().SelectAllByStcd("90000001"), "STNM"));
		}
	}
}
