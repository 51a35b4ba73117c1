-- Water-quality (ShuiZi) database: the tables and the stored procedures that the
-- MelmeRix.DA.ShuiZi classes call. Batches are separated by GO lines.

-- Station master data
CREATE TABLE WQ_STINFO_B (
	STCD varchar(8) NOT NULL PRIMARY KEY,
	STNM varchar(30) NULL,
	STLVL char(1) NULL,
	MNFRQ float NULL,
	ATST float NULL,
	MSUNIT varchar(30) NULL,
	FNDYM varchar(50) NULL,
	NT varchar(254) NULL,
	STADDR varchar(60) NULL,
	ADCD varchar(6) NULL,
	MUNIT varchar(30) NULL,
	RVNM varchar(30) NULL,
	ESLO varchar(7) NULL,
	NTLA varchar(6) NULL,
	BNNM varchar(30) NULL,
	SUBNM varchar(30) NULL
)
GO

-- Station hydrology info
CREATE TABLE WQ_SWINFO_B (
	STCD varchar(8) NOT NULL PRIMARY KEY,
	SWTP char(1) NULL,
	DSFR varchar(50) NULL,
	FD varchar(8) NULL,
	EVLN varchar(50) NULL,
	EVAR varchar(50) NULL,
	EVCB varchar(50) NULL,
	MNRC varchar(60) NULL,
	STFN varchar(9) NULL
)
GO

-- Station type records
CREATE TABLE Sttype_b (
	stcd varchar(8) NOT NULL,
	sttype varchar(10) NULL,
	stdate varchar(50) NULL,
	part char(1) NULL,
	part1 char(1) NULL,
	opman varchar(10) NULL,
	sdate varchar(50) NULL
)
GO

-- Daily water level (Z), discharge (Q) and sediment (S)
CREATE TABLE WQ_ZQ_D (
	STCD char(8) NOT NULL,
	GETM datetime NOT NULL,
	Z varchar(50) NULL,
	Q varchar(50) NULL,
	S varchar(50) NULL,
	PRIMARY KEY (STCD, GETM)
)
GO

-- Water-quality evaluation results of a station
CREATE TABLE WQ_STER_E (
	STCD char(8) NOT NULL,
	EVT varchar(50) NOT NULL,
	EVMTD char(2) NULL,
	EVP varchar(50) NULL,
	AVGZ varchar(50) NULL,
	AVGQ varchar(50) NULL,
	WQC char(1) NULL,
	ZYCBXM varchar(255) NULL,
	PRIMARY KEY (STCD, EVT)
)
GO

-- Water-quality elements of each table (ITABB) with their flags and grade limits
CREATE TABLE WQ_EVGR_E (
	ITABB varchar(50) NOT NULL,
	FLDCD varchar(50) NOT NULL,
	FLDNM varchar(50) NULL,
	ZDBZ varchar(50) NULL,
	WQGRD varchar(50) NULL,
	GRD1 varchar(50) NULL,
	GRD2 varchar(50) NULL,
	GRD3 varchar(50) NULL,
	GRD4 varchar(50) NULL,
	GRD5 varchar(50) NULL,
	PRIMARY KEY (ITABB, FLDCD)
)
GO

-- Inspections: entry tables, their items, and the items set for each station
CREATE TABLE InspectTable_B (
	tablename varchar(50) NOT NULL PRIMARY KEY,
	tabletitle varchar(100) NULL
)
GO

CREATE TABLE Inspect_B (
	ID_Code varchar(50) NOT NULL PRIMARY KEY,
	tablename varchar(50) NOT NULL,
	itemname varchar(100) NULL
)
GO

CREATE TABLE InspectSet (
	stcd varchar(8) NOT NULL,
	InspectSetCode varchar(1000) NOT NULL,
	PRIMARY KEY (stcd, InspectSetCode)
)
GO

-- Lookup lists
CREATE TABLE province_b (
	province_c varchar(50) NOT NULL PRIMARY KEY,
	province_name varchar(50) NULL
)
GO

CREATE TABLE City_b (
	city_c varchar(50) NOT NULL PRIMARY KEY,
	city_name varchar(50) NULL,
	province_c varchar(50) NOT NULL
)
GO

CREATE TABLE Bnnm_b (
	bnnm varchar(30) NOT NULL PRIMARY KEY
)
GO

CREATE TABLE Rvnm_b (
	rvnm varchar(30) NOT NULL,
	bnnm varchar(30) NOT NULL,
	PRIMARY KEY (rvnm, bnnm)
)
GO

CREATE TABLE Subnm_b (
	subnm varchar(30) NOT NULL,
	bnnm varchar(30) NOT NULL,
	PRIMARY KEY (subnm, bnnm)
)
GO

CREATE TABLE Stlvl_b (
	stlvl char(1) NOT NULL PRIMARY KEY,
	stlvlnm varchar(30) NULL
)
GO

CREATE TABLE Wq_ad_b (
	ADCD varchar(6) NOT NULL PRIMARY KEY,
	ADNM varchar(50) NULL
)
GO

CREATE TABLE Year_name (
	year_name varchar(50) NOT NULL PRIMARY KEY
)
GO

-- Employee duty posts
CREATE TABLE mrDuty (
	ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	empID int NOT NULL,
	depID int NOT NULL,
	fcxm varchar(50) NULL,
	zynx varchar(50) NULL,
	jcgw varchar(50) NULL,
	zcxm varchar(50) NULL
)
GO

-- Equipment checkups
CREATE TABLE equipmentCheckup (
	assetsID int NOT NULL PRIMARY KEY,
	equipmentCheckupMan varchar(50) NULL,
	equipmentCheckupUnit varchar(50) NULL,
	equipmentCheckupCycle varchar(50) NULL,
	equipmentCheckupDate varchar(50) NULL
)
GO

-- ===== Station master data =====
CREATE PROCEDURE wq_Stinfo_bInsert
	@STLVL char(1) = NULL, @MNFRQ float = NULL, @ATST float = NULL, @STCD varchar(8),
	@MSUNIT varchar(30) = NULL, @FNDYM varchar(50) = NULL, @NT varchar(254) = NULL, @STADDR varchar(60) = NULL,
	@ADCD varchar(6) = NULL, @MUNIT varchar(30) = NULL, @RVNM varchar(30) = NULL, @ESLO varchar(7) = NULL,
	@NTLA varchar(6) = NULL, @STNM varchar(30) = NULL, @BNNM varchar(30) = NULL, @SUBNM varchar(30) = NULL
AS
INSERT INTO WQ_STINFO_B (STCD, STNM, STLVL, MNFRQ, ATST, MSUNIT, FNDYM, NT, STADDR, ADCD, MUNIT, RVNM, ESLO, NTLA, BNNM, SUBNM)
VALUES (@STCD, @STNM, @STLVL, @MNFRQ, @ATST, @MSUNIT, @FNDYM, @NT, @STADDR, @ADCD, @MUNIT, @RVNM, @ESLO, @NTLA, @BNNM, @SUBNM)
GO

CREATE PROCEDURE wq_Stinfo_bUpdate
	@STLVL char(1) = NULL, @MNFRQ float = NULL, @ATST float = NULL, @STCD varchar(8),
	@MSUNIT varchar(30) = NULL, @FNDYM varchar(50) = NULL, @NT varchar(254) = NULL, @STADDR varchar(60) = NULL,
	@ADCD varchar(6) = NULL, @MUNIT varchar(30) = NULL, @RVNM varchar(30) = NULL, @ESLO varchar(7) = NULL,
	@NTLA varchar(6) = NULL, @STNM varchar(30) = NULL, @BNNM varchar(30) = NULL, @SUBNM varchar(30) = NULL
AS
UPDATE WQ_STINFO_B SET STNM = @STNM, STLVL = @STLVL, MNFRQ = @MNFRQ, ATST = @ATST, MSUNIT = @MSUNIT, FNDYM = @FNDYM,
	NT = @NT, STADDR = @STADDR, ADCD = @ADCD, MUNIT = @MUNIT, RVNM = @RVNM, ESLO = @ESLO, NTLA = @NTLA,
	BNNM = @BNNM, SUBNM = @SUBNM
WHERE STCD = @STCD
GO

CREATE PROCEDURE Wq_stinfo_bSelectByMsunit @msunit varchar(50)
AS
SELECT STCD, STNM FROM WQ_STINFO_B WHERE MSUNIT = @msunit ORDER BY STCD
GO

CREATE PROCEDURE Wq_stinfo_bSelectAllByMsUnit @msunit varchar(50)
AS
SELECT * FROM WQ_STINFO_B WHERE MSUNIT = @msunit ORDER BY STCD
GO

CREATE PROCEDURE Wq_stinfo_bSelectAllByMsunitAndBnnmAndSubnm @msunit varchar(50), @bnnm varchar(50), @subnm varchar(50)
AS
SELECT * FROM WQ_STINFO_B WHERE MSUNIT = @msunit AND BNNM = @bnnm AND SUBNM = @subnm ORDER BY STCD
GO

CREATE PROCEDURE Wq_stinfo_bSelectAllByStcd @stcd varchar(50)
AS
SELECT * FROM WQ_STINFO_B WHERE STCD = @stcd
GO

CREATE PROCEDURE Wq_stinfo_bSelectStcdByStcd @stcd varchar(50)
AS
SELECT STCD FROM WQ_STINFO_B WHERE STCD = @stcd
GO

-- ===== Station hydrology info and station type =====
CREATE PROCEDURE WQ_SWINFO_BInsert
	@SWTP char(1) = NULL, @DSFR varchar(50) = NULL, @FD varchar(8) = NULL, @EVLN varchar(50) = NULL,
	@EVAR varchar(50) = NULL, @EVCB varchar(50) = NULL, @STCD varchar(8), @MNRC varchar(60) = NULL, @STFN varchar(9) = NULL
AS
INSERT INTO WQ_SWINFO_B (STCD, SWTP, DSFR, FD, EVLN, EVAR, EVCB, MNRC, STFN)
VALUES (@STCD, @SWTP, @DSFR, @FD, @EVLN, @EVAR, @EVCB, @MNRC, @STFN)
GO

CREATE PROCEDURE WQ_SWINFO_BUpdate
	@SWTP char(1) = NULL, @DSFR varchar(50) = NULL, @FD varchar(8) = NULL, @EVLN varchar(50) = NULL,
	@EVAR varchar(50) = NULL, @EVCB varchar(50) = NULL, @STCD varchar(8), @MNRC varchar(60) = NULL, @STFN varchar(9) = NULL
AS
UPDATE WQ_SWINFO_B SET SWTP = @SWTP, DSFR = @DSFR, FD = @FD, EVLN = @EVLN, EVAR = @EVAR, EVCB = @EVCB,
	MNRC = @MNRC, STFN = @STFN
WHERE STCD = @STCD
GO

CREATE PROCEDURE WQ_SWINFO_BSelectByStcd @stcd varchar(50)
AS
SELECT * FROM WQ_SWINFO_B WHERE STCD = @stcd
GO

CREATE PROCEDURE Sttype_bInsert
	@part char(1) = NULL, @part1 char(1) = NULL, @opman varchar(10) = NULL, @sdate varchar(50) = NULL,
	@stcd varchar(8), @sttype varchar(10) = NULL, @stdate varchar(50) = NULL
AS
INSERT INTO Sttype_b (stcd, sttype, stdate, part, part1, opman, sdate)
VALUES (@stcd, @sttype, @stdate, @part, @part1, @opman, @sdate)
GO

-- ===== Daily water level and flow =====
-- The daily values are entered through this procedure only (there is no insert):
-- it updates the day's row, or adds it when the day has none yet.
CREATE PROCEDURE WQ_ZQ_DUpdate
	@STCD char(8), @GETM varchar(50), @Z varchar(50) = NULL, @Q varchar(50) = NULL, @S varchar(50) = NULL
AS
IF EXISTS (SELECT STCD FROM WQ_ZQ_D WHERE STCD = @STCD AND GETM = convert(datetime, @GETM))
	UPDATE WQ_ZQ_D SET Z = @Z, Q = @Q, S = @S WHERE STCD = @STCD AND GETM = convert(datetime, @GETM)
ELSE
	INSERT INTO WQ_ZQ_D (STCD, GETM, Z, Q, S) VALUES (@STCD, convert(datetime, @GETM), @Z, @Q, @S)
GO

CREATE PROCEDURE WQ_ZQ_DDelete @STCD char(8), @GETM varchar(50)
AS
DELETE FROM WQ_ZQ_D WHERE STCD = @STCD AND GETM = convert(datetime, @GETM)
GO

-- The rows of the station in the year of @getm
CREATE PROCEDURE WQ_ZQ_DSelectByStcdAndGETM @stcd varchar(50), @getm varchar(50)
AS
SELECT STCD, GETM, Z, Q, S FROM WQ_ZQ_D
WHERE STCD = @stcd AND year(GETM) = year(convert(datetime, @getm))
ORDER BY GETM
GO

CREATE PROCEDURE WQ_ZQ_DSelectZQByStcdAndGETM @stcd varchar(50), @getm varchar(50)
AS
SELECT Z, Q FROM WQ_ZQ_D
WHERE STCD = @stcd AND year(GETM) = year(convert(datetime, @getm))
ORDER BY GETM
GO

-- ===== Water-quality evaluation =====
CREATE PROCEDURE WQ_STER_EInsert
	@STCD char(8), @EVT varchar(50), @EVMTD char(2) = NULL, @EVP varchar(50) = NULL,
	@AVGZ varchar(50) = NULL, @AVGQ varchar(50) = NULL, @WQC char(1) = NULL, @ZYCBXM char(255) = NULL
AS
INSERT INTO WQ_STER_E (STCD, EVT, EVMTD, EVP, AVGZ, AVGQ, WQC, ZYCBXM)
VALUES (@STCD, @EVT, @EVMTD, @EVP, @AVGZ, @AVGQ, @WQC, @ZYCBXM)
GO

CREATE PROCEDURE WQ_STER_EUpdate
	@STCD char(8), @EVT varchar(50), @AVGZ varchar(50) = NULL, @AVGQ varchar(50) = NULL,
	@WQC char(1) = NULL, @ZYCBXM char(255) = NULL
AS
UPDATE WQ_STER_E SET AVGZ = @AVGZ, AVGQ = @AVGQ, WQC = @WQC, ZYCBXM = @ZYCBXM
WHERE STCD = @STCD AND EVT = @EVT
GO

CREATE PROCEDURE WQ_STER_ESelectByStcdAndEvt @stcd varchar(50), @evt varchar(50)
AS
SELECT * FROM WQ_STER_E WHERE STCD = @stcd AND EVT = @evt
GO

CREATE PROCEDURE WQ_EVGR_ESelect
AS
SELECT * FROM WQ_EVGR_E ORDER BY ITABB, FLDCD
GO

CREATE PROCEDURE WQ_EVGR_ESelectByItabbAndZdbz @itabb varchar(50), @zdbz varchar(50)
AS
SELECT * FROM WQ_EVGR_E WHERE ITABB = @itabb AND ZDBZ = @zdbz ORDER BY FLDCD
GO

CREATE PROCEDURE WQ_EVGR_ESelectByItabbAndWqgrd @itabb varchar(50), @wqgrd varchar(50)
AS
SELECT * FROM WQ_EVGR_E WHERE ITABB = @itabb AND WQGRD = @wqgrd ORDER BY FLDCD
GO

-- ===== Inspections =====
CREATE PROCEDURE InspectTable_BSelect
AS
SELECT * FROM InspectTable_B ORDER BY tablename
GO

CREATE PROCEDURE Inspect_BSelectByTablename @tablename varchar(50)
AS
SELECT * FROM Inspect_B WHERE tablename = @tablename ORDER BY ID_Code
GO

CREATE PROCEDURE Inspect_BSelectByIDCode @idcode varchar(50)
AS
SELECT * FROM Inspect_B WHERE ID_Code = @idcode
GO

-- Runs the SQL text that the inspection entry screens build
CREATE PROCEDURE sqlText @sql varchar(8000)
AS
EXEC (@sql)
GO

CREATE PROCEDURE inspectSetInsert @stcd varchar(8), @InspectSetCode varchar(1000)
AS
INSERT INTO InspectSet (stcd, InspectSetCode) VALUES (@stcd, @InspectSetCode)
GO

CREATE PROCEDURE InspectSetSelectByStcd @stcd varchar(50)
AS
SELECT * FROM InspectSet WHERE stcd = @stcd ORDER BY InspectSetCode
GO

CREATE PROCEDURE InspectSetSelectByStcdAndInspectSetCode @stcd varchar(50), @inspectSetCode varchar(50)
AS
SELECT * FROM InspectSet WHERE stcd = @stcd AND InspectSetCode = @inspectSetCode
GO

-- ===== Lookup lists =====
CREATE PROCEDURE province_bSelect
AS
SELECT * FROM province_b ORDER BY province_c
GO

CREATE PROCEDURE City_bSelectByProvince_c @province_c varchar(50)
AS
SELECT * FROM City_b WHERE province_c = @province_c ORDER BY city_c
GO

CREATE PROCEDURE Bnnm_bSelect
AS
SELECT * FROM Bnnm_b ORDER BY bnnm
GO

CREATE PROCEDURE Rvnm_bSelectByBnnm @bnnm varchar(50)
AS
SELECT * FROM Rvnm_b WHERE bnnm = @bnnm ORDER BY rvnm
GO

CREATE PROCEDURE Subnm_bBSelectByBnnm @bnnm varchar(50)
AS
SELECT * FROM Subnm_b WHERE bnnm = @bnnm ORDER BY subnm
GO

CREATE PROCEDURE Stlvl_bSelect
AS
SELECT * FROM Stlvl_b ORDER BY stlvl
GO

CREATE PROCEDURE Wq_ad_bSelect
AS
SELECT * FROM Wq_ad_b ORDER BY ADCD
GO

CREATE PROCEDURE Year_nameSelect
AS
SELECT * FROM Year_name ORDER BY year_name
GO

-- ===== Employee duty posts =====
CREATE PROCEDURE mrDutyInsert
	@empID int, @depID int, @fcxm varchar(50) = NULL, @zynx varchar(50) = NULL, @jcgw varchar(50) = NULL, @zcxm varchar(50) = NULL
AS
INSERT INTO mrDuty (empID, depID, fcxm, zynx, jcgw, zcxm) VALUES (@empID, @depID, @fcxm, @zynx, @jcgw, @zcxm)
GO

CREATE PROCEDURE mrDutyUpdate
	@ID int, @empID int, @depID int, @fcxm varchar(50) = NULL, @zynx varchar(50) = NULL, @jcgw varchar(50) = NULL, @zcxm varchar(50) = NULL
AS
UPDATE mrDuty SET empID = @empID, depID = @depID, fcxm = @fcxm, zynx = @zynx, jcgw = @jcgw, zcxm = @zcxm
WHERE ID = @ID
GO

CREATE PROCEDURE mrDutyDelete @ID int
AS
DELETE FROM mrDuty WHERE ID = @ID
GO

CREATE PROCEDURE mrDutySelectByID @ID int
AS
SELECT * FROM mrDuty WHERE ID = @ID
GO

CREATE PROCEDURE mrDutySelectByDepID @depID int
AS
SELECT * FROM mrDuty WHERE depID = @depID ORDER BY ID
GO

-- ===== Equipment checkups =====
CREATE PROCEDURE equipmentCheckupInsert
	@assetsID int, @equipmentCheckupMan varchar(50) = NULL, @equipmentCheckupUnit varchar(50) = NULL,
	@equipmentCheckupCycle varchar(50) = NULL, @equipmentCheckupDate varchar(50) = NULL
AS
INSERT INTO equipmentCheckup (assetsID, equipmentCheckupMan, equipmentCheckupUnit, equipmentCheckupCycle, equipmentCheckupDate)
VALUES (@assetsID, @equipmentCheckupMan, @equipmentCheckupUnit, @equipmentCheckupCycle, @equipmentCheckupDate)
GO

CREATE PROCEDURE equipmentCheckupUpdate
	@assetsID int, @equipmentCheckupMan varchar(50) = NULL, @equipmentCheckupUnit varchar(50) = NULL,
	@equipmentCheckupCycle varchar(50) = NULL, @equipmentCheckupDate varchar(50) = NULL
AS
UPDATE equipmentCheckup SET equipmentCheckupMan = @equipmentCheckupMan, equipmentCheckupUnit = @equipmentCheckupUnit,
	equipmentCheckupCycle = @equipmentCheckupCycle, equipmentCheckupDate = @equipmentCheckupDate
WHERE assetsID = @assetsID
GO

CREATE PROCEDURE equipmentCheckupDelete @assetsID int
AS
DELETE FROM equipmentCheckup WHERE assetsID = @assetsID
GO

CREATE PROCEDURE equipmentCheckupSelectByAssetsID @assetsID int
AS
SELECT * FROM equipmentCheckup WHERE assetsID = @assetsID
GO
