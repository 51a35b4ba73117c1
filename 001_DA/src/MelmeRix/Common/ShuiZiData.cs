namespace MelmeRix.Common.Data.ShuiZi
{
	/// <summary>Duty post of an employee (mrDuty).</summary>
	public class EmpData
	{
		public int ID, empID, depID;
		public string fcxm, zynx, jcgw, zcxm;
	}

	/// <summary>Checkup of one asset.</summary>
	public class EquipmentCheckupData
	{
		public int assetsID;
		public string equipmentCheckupMan, equipmentCheckupUnit, equipmentCheckupCycle, equipmentCheckupDate;
	}

	/// <summary>Inspection items set for a station.</summary>
	public class InspectSetData
	{
		public string stcd, InspectSetCode;
	}

	/// <summary>Station type record.</summary>
	public class Sttype_bData
	{
		public string part, part1, opman, sdate, stcd, sttype, stdate;
	}

	/// <summary>Water-quality evaluation result of a station.</summary>
	public class WQ_STER_EData
	{
		public string STCD, EVT, EVMTD, EVP, AVGZ, AVGQ, WQC, ZYCBXM;
	}

	/// <summary>Hydrology info of a station.</summary>
	public class WQ_SWINFO_BData
	{
		public string SWTP, DSFR, FD, EVLN, EVAR, EVCB, STCD, MNRC, STFN;
	}

	/// <summary>Daily water level, discharge and sediment of a station.</summary>
	public class WQ_ZQ_DData
	{
		public string STCD, GETM, Z, Q, S;
	}

	/// <summary>Station master data.</summary>
	public class Wq_Stinfo_bData
	{
		public string STLVL, STCD, MSUNIT, FNDYM, NT, STADDR, ADCD, MUNIT, RVNM, ESLO, NTLA, STNM, BNNM, SUBNM;
		public double MNFRQ, ATST;
	}
}
