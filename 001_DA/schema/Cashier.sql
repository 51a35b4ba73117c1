-- Hotel cashier database: the tables and the stored procedures that DA.Cashier2006DA calls.
-- Loaded by the SQL Server stand-in (stubs/SqlServerStandIn); batches are separated by GO.
-- Conventions used throughout:
--   account.accttype: 1 guest, 2 group, 3 special (front-desk/company) account, 4 AR account.
--   trans.amount is signed: charges (trncfg.type 'D') are positive, payments ('P') and
--   deposits ('C') negative, so the open balance of an account is sum(amount) of its open items.
--   trans.status: 0 open, 1 settled or pre-settled, 2 scribed (reversed), 3 written off.
--   receipt.kind: 'S' settle, 'P' pre-settle, 'T' transfer to another account, 'A' transfer to AR,
--   'M' transfer to a member card; receipt.status 1 = cancelled.
--   Lists (serials, codes, amounts, accounts, registers) are comma separated. An empty serial
--   list selects the open items of the folio named.
--   Values the screens send that a procedure has no use for (the debit/deposit/payment selection
--   texts, settle types, user and module names) are taken and left unused.
--   systeminfo holds the hotel date under code 'HotelDate' (yyyy-MM-dd) and the room fee code
--   under 'RmFeeCode'.

CREATE TABLE acct_type (accttype tinyint NOT NULL PRIMARY KEY, descp nvarchar(30))
GO
CREATE TABLE account (acct int NOT NULL PRIMARY KEY, accttype tinyint NOT NULL, name nvarchar(60),
	status varchar(10) DEFAULT 'I', grpacct int DEFAULT 0, company varchar(60) DEFAULT '',
	cronum varchar(15) DEFAULT '', postctrl varchar(300) DEFAULT '', secret tinyint DEFAULT 0,
	memcardno varchar(30) DEFAULT '', paymethod nvarchar(60) DEFAULT '', credit money DEFAULT 0,
	frozen tinyint DEFAULT 0, spstatus tinyint DEFAULT 0, sptype tinyint DEFAULT 0,
	tano varchar(30) DEFAULT '', contact varchar(60) DEFAULT '', phone varchar(30) DEFAULT '',
	orgdate datetime, clerk varchar(5) DEFAULT '', nopost tinyint DEFAULT 0, arrdate datetime, dptdate datetime)
GO
CREATE TABLE room (room varchar(10) NOT NULL PRIMARY KEY, rmtype varchar(10), rate money DEFAULT 0,
	hourrate money DEFAULT 0, status varchar(10) DEFAULT 'VC')
GO
CREATE TABLE register (register int NOT NULL PRIMARY KEY, acct int NOT NULL, room varchar(10),
	name nvarchar(60), arrdate datetime, dptdate datetime, olddptdate datetime,
	status varchar(10) DEFAULT 'I', rmfee money DEFAULT 0, hourroom tinyint DEFAULT 0,
	addrmfee tinyint DEFAULT 0, share tinyint DEFAULT 0, packages varchar(60) DEFAULT '',
	consummark varchar(10) DEFAULT '', outclerk varchar(5) DEFAULT '')
GO
CREATE TABLE gstmsg (register int NOT NULL, item nvarchar(60), msg nvarchar(200))
GO
CREATE TABLE gstborrow (register int NOT NULL, item nvarchar(60), qty int DEFAULT 1)
GO
CREATE TABLE photo (serial int IDENTITY(1,1) PRIMARY KEY, acct int, accttype int, imagedescp varchar(60),
	imagearray image, imagesize int, clerk varchar(4), createdate datetime DEFAULT (getdate()))
GO
CREATE TABLE trncfg (transcode smallint NOT NULL PRIMARY KEY, descp varchar(100), type varchar(3) DEFAULT 'D',
	excode varchar(3) DEFAULT '', runtype varchar(1) DEFAULT '1')
GO
CREATE TABLE exchange (excode varchar(3) NOT NULL PRIMARY KEY, exrate float)
GO
CREATE TABLE systeminfo (code varchar(30) NOT NULL PRIMARY KEY, value varchar(100), descp nvarchar(60))
GO
CREATE TABLE clerk (clerk varchar(5) NOT NULL PRIMARY KEY, name nvarchar(30), password varchar(200),
	authtype tinyint DEFAULT 0)
GO
CREATE TABLE cancelreason (type tinyint, reason nvarchar(60))
GO
CREATE TABLE folioitem (code varchar(1) NOT NULL PRIMARY KEY, descp varchar(60))
GO
CREATE TABLE folio (acct int NOT NULL, accttype tinyint, code varchar(1) NOT NULL, descp varchar(60),
	register int DEFAULT 0, txtoregister int DEFAULT 0, txtogrpacct int DEFAULT 0,
	txtocompanyacct int DEFAULT 0, txtoaracct int DEFAULT 0, txtomemcardno varchar(10) DEFAULT '',
	txtofolio varchar(1) DEFAULT '', txtype tinyint DEFAULT 0, totalcomm varchar(30) DEFAULT '',
	clerk varchar(5), module nvarchar(60), PRIMARY KEY (acct, code))
GO
CREATE TABLE trans (serial int IDENTITY(1,1) PRIMARY KEY, acct int NOT NULL, accttype tinyint,
	register int DEFAULT 0, room varchar(10) DEFAULT '', folio varchar(1) DEFAULT 'A', transcode smallint,
	subtranscode smallint DEFAULT 0, amount money DEFAULT 0, refer varchar(30) DEFAULT '',
	comment nvarchar(100) DEFAULT '', refer2 varchar(30) DEFAULT '', comment2 nvarchar(100) DEFAULT '',
	clerk varchar(5), module nvarchar(60) DEFAULT '', transdate datetime DEFAULT (getdate()),
	bdate varchar(10), status tinyint DEFAULT 0, receiptno int DEFAULT 0, auperson varchar(30) DEFAULT '',
	aureason nvarchar(200) DEFAULT '', txfrreceipt int DEFAULT 0, txfracct int DEFAULT 0,
	txfraccttype tinyint DEFAULT 0, txfrregister int DEFAULT 0, txfrfolio varchar(1) DEFAULT '',
	yktcardno varchar(20) DEFAULT '', ykttype tinyint DEFAULT 0)
GO
CREATE TABLE receipt (receiptno int IDENTITY(1,1) PRIMARY KEY, acct int, accttype tinyint, register int,
	room varchar(10), kind varchar(1), amount money DEFAULT 0, clerk varchar(5), userid varchar(30),
	completedate datetime DEFAULT (getdate()), status tinyint DEFAULT 0, comment nvarchar(100) DEFAULT '',
	handrefer varchar(15) DEFAULT '', yktcardno varchar(20) DEFAULT '', isgrpcard tinyint DEFAULT 0,
	txtoacct int DEFAULT 0)
GO
CREATE TABLE trans_temp (register int, acct int, accttype int, room varchar(10), transcode smallint,
	amount money, clerk varchar(5), userid varchar(30))
GO
CREATE TABLE prnposttemp (transcode smallint, amount varchar(30), refer varchar(30), comment nvarchar(100),
	clerk varchar(4), userid varchar(128), acct int, accttype tinyint, register int, isar tinyint)
GO
CREATE TABLE postctrl_detail (ctrlserial int IDENTITY(1,1) PRIMARY KEY, acct int, accttype tinyint,
	register int, transcodelist varchar(2000), totalcomm varchar(30), clerk varchar(5), module varchar(60))
GO
CREATE TABLE posttemplate (code varchar(3) NOT NULL, type tinyint NOT NULL, descp nvarchar(60),
	postctrl varchar(300), PRIMARY KEY (code, type))
GO
CREATE TABLE posttemplate_detail (code varchar(3), type tinyint, folio varchar(1), transcodelist varchar(2000))
GO
CREATE TABLE special_type (type tinyint NOT NULL PRIMARY KEY, descp nvarchar(30))
GO
CREATE TABLE memcard (cardid varchar(10) NOT NULL PRIMARY KEY, cardno varchar(40), password varchar(15),
	name varchar(60), company varchar(40), balance real DEFAULT 0, point float DEFAULT 0,
	cardtype tinyint DEFAULT 0)
GO
CREATE TABLE badcard (cardno varchar(30) NOT NULL PRIMARY KEY)
GO
CREATE TABLE gift (transcode smallint, minamount money, face money)
GO
CREATE TABLE sdp_lock (keyvalue varchar(200), tablename varchar(50), keyname varchar(50), userid varchar(100),
	ipaddress varchar(20), locktime datetime DEFAULT (getdate()))
GO
CREATE TABLE tmpselprint (clerk varchar(5), userid varchar(20), seriallist varchar(7000))
GO
CREATE TABLE rminspect (serial int IDENTITY(1,1) PRIMARY KEY, room varchar(8000), serials varchar(8000),
	operation tinyint, dealname nvarchar(60), clerk varchar(4), userid varchar(20), module varchar(10),
	sendtime datetime DEFAULT (getdate()))
GO
CREATE TABLE rsv_share_temp (userid varchar(20), register int)
GO
CREATE TABLE fastsearch_menu (id int NOT NULL PRIMARY KEY, title nvarchar(30), field varchar(30))
GO
-- work tables of the list and paging helpers
CREATE TABLE list_buf (lkey varchar(30), pos int, item varchar(200))
GO
CREATE TABLE page_buf (pos int IDENTITY(1,1) PRIMARY KEY, id int)
GO

-- Splits a comma separated list into list_buf rows (lkey, pos 1..n, item).
CREATE PROCEDURE cashier_split_list @lkey varchar(30), @list varchar(8000)
AS
BEGIN
	DECLARE @i int, @n int, @pos int, @item varchar(200), @c varchar(1)
	DELETE FROM list_buf WHERE lkey = @lkey
	SELECT @i = 1, @n = len(isnull(@list, '')), @pos = 1, @item = ''
	WHILE @i <= @n
	BEGIN
		SET @c = substring(@list, @i, 1)
		IF @c = ','
		BEGIN
			INSERT INTO list_buf (lkey, pos, item) VALUES (@lkey, @pos, ltrim(rtrim(@item)))
			SELECT @pos = @pos + 1, @item = ''
		END
		ELSE
			SET @item = @item + @c
		SET @i = @i + 1
	END
	IF ltrim(@item) <> ''
		INSERT INTO list_buf (lkey, pos, item) VALUES (@lkey, @pos, ltrim(rtrim(@item)))
END
GO
-- Posts the payment lines of a settle or pre-settle (parallel code/amount/refer/remark lists)
-- onto the account as items of the receipt; the sign follows the code's type.
CREATE PROCEDURE cashier_post_lines @receiptno int, @acct int, @accttype tinyint, @register int,
	@room varchar(10), @folio varchar(1), @status tinyint, @codes varchar(8000), @amounts varchar(8000),
	@refers varchar(8000), @remarks nvarchar(4000), @clerk varchar(5)
AS
BEGIN
	EXEC cashier_split_list 'code', @codes
	EXEC cashier_split_list 'amount', @amounts
	EXEC cashier_split_list 'refer', @refers
	EXEC cashier_split_list 'remark', @remarks
	INSERT INTO trans (acct, accttype, register, room, folio, transcode, amount, refer, comment, clerk, bdate, status, receiptno)
	SELECT @acct, @accttype, @register, @room, @folio, cast(c.item AS smallint),
		CASE WHEN t.type = 'D' THEN cast(a.item AS money) ELSE -cast(a.item AS money) END,
		isnull(r.item, ''), isnull(m.item, ''), @clerk,
		(SELECT value FROM systeminfo WHERE code = 'HotelDate'), @status, @receiptno
	FROM list_buf c JOIN list_buf a ON a.lkey = 'amount' AND a.pos = c.pos
		JOIN trncfg t ON t.transcode = cast(c.item AS smallint)
		LEFT JOIN list_buf r ON r.lkey = 'refer' AND r.pos = c.pos
		LEFT JOIN list_buf m ON m.lkey = 'remark' AND m.pos = c.pos
	WHERE c.lkey = 'code' AND c.item <> ''
END
GO
-- Sum of the signed amounts the payment lines would post (used before settling to check balance).
CREATE PROCEDURE cashier_lines_total @codes varchar(8000), @amounts varchar(8000), @total money OUTPUT
AS
BEGIN
	EXEC cashier_split_list 'code', @codes
	EXEC cashier_split_list 'amount', @amounts
	SELECT @total = isnull(sum(CASE WHEN t.type = 'D' THEN cast(a.item AS money) ELSE -cast(a.item AS money) END), 0)
	FROM list_buf c JOIN list_buf a ON a.lkey = 'amount' AND a.pos = c.pos
		JOIN trncfg t ON t.transcode = cast(c.item AS smallint)
	WHERE c.lkey = 'code' AND c.item <> ''
END
GO

-- ==== Settle / pre-settle / checkout ====
-- inCashierPreSettleDA:int[]
CREATE PROCEDURE hy2005_cashier_p_YuJie_preSettle
	@p_acct int, @p_register int, @p_accttype tinyint, @p_room varchar(10), @p_folio varchar(1),
	@p_transcodelist varchar(8000), @p_amountlist varchar(8000), @p_referlist varchar(8000),
	@p_remarkslist nvarchar(4000), @p_seriallist varchar(8000), @p_selectdebit varchar(30),
	@p_selectdeposit varchar(30), @p_selectpayment varchar(30), @p_clerk varchar(5),
	@p_userid varchar(30), @p_completedate varchar(20), @p_addrmfee tinyint, @mp_success tinyint OUTPUT,
	@mp_receiptno int OUTPUT
AS
BEGIN
	-- Pre-settles the selected open items (the serial list, or the whole folio when it is empty)
	-- and, with @p_addrmfee = 1, the room fee prepared by YuJie_insertTransTemp, against the
	-- payment lines; fails (0) when they do not balance.
	DECLARE @sel money, @pay money
	SELECT @mp_success = 0, @mp_receiptno = 0
	IF NOT EXISTS (SELECT * FROM account WHERE acct = @p_acct AND frozen = 0) RETURN
	SELECT @sel = isnull(sum(amount), 0) FROM trans WHERE status = 0 AND acct = @p_acct
		AND ((@p_seriallist <> '' AND ',' + @p_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@p_seriallist = '' AND folio = @p_folio))
	IF @p_addrmfee = 1
		SELECT @sel = @sel + isnull(sum(amount), 0) FROM trans_temp
		WHERE register = @p_register AND clerk = @p_clerk AND userid = @p_userid
	EXEC cashier_lines_total @p_transcodelist, @p_amountlist, @pay OUTPUT
	IF @sel + @pay <> 0 RETURN
	IF isnull(@p_completedate, '') = '' SET @p_completedate = convert(varchar(20), getdate(), 120)
	INSERT INTO receipt (acct, accttype, register, room, kind, amount, clerk, userid, completedate)
	VALUES (@p_acct, @p_accttype, @p_register, @p_room, 'P', @sel, @p_clerk, @p_userid, convert(datetime, @p_completedate))
	SET @mp_receiptno = SCOPE_IDENTITY()
	UPDATE trans SET status = 1, receiptno = @mp_receiptno WHERE status = 0 AND acct = @p_acct
		AND ((@p_seriallist <> '' AND ',' + @p_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@p_seriallist = '' AND folio = @p_folio))
	IF @p_addrmfee = 1
	BEGIN
		INSERT INTO trans (acct, accttype, register, room, folio, transcode, amount, clerk, bdate, status, receiptno, refer2)
		SELECT acct, accttype, register, room, @p_folio, transcode, amount, clerk,
			(SELECT value FROM systeminfo WHERE code = 'HotelDate'), 1, @mp_receiptno, cast(@mp_receiptno AS varchar(12))
		FROM trans_temp WHERE register = @p_register AND clerk = @p_clerk AND userid = @p_userid
		DELETE FROM trans_temp WHERE register = @p_register AND clerk = @p_clerk AND userid = @p_userid
		UPDATE register SET addrmfee = 1 WHERE register = @p_register
	END
	EXEC cashier_post_lines @mp_receiptno, @p_acct, @p_accttype, @p_register, @p_room, @p_folio, 1,
		@p_transcodelist, @p_amountlist, @p_referlist, @p_remarkslist, @p_clerk
	SET @mp_success = 1
END
GO
-- inCashierSettleDA:int[]
CREATE PROCEDURE hy2005_cashier_p_settle
	@p_acct int, @p_register int, @p_accttype tinyint, @p_room varchar(10), @p_folio varchar(1),
	@p_transcodelist varchar(8000), @p_amountlist varchar(8000), @p_referlist varchar(8000),
	@p_remarkslist nvarchar(4000), @p_type smallint, @p_seriallist varchar(8000),
	@p_selectdebit varchar(30), @p_selectdeposit varchar(30), @p_selectpayment varchar(30),
	@p_presettlermfee varchar(30), @p_presettlermfee2 varchar(30), @p_presettlecheckout tinyint,
	@p_clerk varchar(5), @p_userid varchar(30), @mp_success tinyint OUTPUT, @mp_receiptno int OUTPUT
AS
BEGIN
	-- Settles the selected open items against the payment lines; fails (0) when they do not
	-- balance or the account is frozen. @p_presettlecheckout = 1 also checks the register out.
	DECLARE @sel money, @pay money
	SELECT @mp_success = 0, @mp_receiptno = 0
	IF NOT EXISTS (SELECT * FROM account WHERE acct = @p_acct AND frozen = 0) RETURN
	SELECT @sel = isnull(sum(amount), 0) FROM trans WHERE status = 0 AND acct = @p_acct
		AND ((@p_seriallist <> '' AND ',' + @p_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@p_seriallist = '' AND folio = @p_folio))
	EXEC cashier_lines_total @p_transcodelist, @p_amountlist, @pay OUTPUT
	IF @sel + @pay <> 0 RETURN
	INSERT INTO receipt (acct, accttype, register, room, kind, amount, clerk, userid)
	VALUES (@p_acct, @p_accttype, @p_register, @p_room, 'S', @sel, @p_clerk, @p_userid)
	SET @mp_receiptno = SCOPE_IDENTITY()
	UPDATE trans SET status = 1, receiptno = @mp_receiptno WHERE status = 0 AND acct = @p_acct
		AND ((@p_seriallist <> '' AND ',' + @p_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@p_seriallist = '' AND folio = @p_folio))
	EXEC cashier_post_lines @mp_receiptno, @p_acct, @p_accttype, @p_register, @p_room, @p_folio, 1,
		@p_transcodelist, @p_amountlist, @p_referlist, @p_remarkslist, @p_clerk
	IF @p_presettlecheckout = 1
		UPDATE register SET status = 'O', olddptdate = dptdate, dptdate = getdate(), outclerk = @p_clerk
		WHERE register = @p_register
	SET @mp_success = 1
END
GO
-- CheckOutRoomByUnitInvoiceDA:int
CREATE PROCEDURE hy2005_cashier_p_checkout
	@mp_acct int, @mp_register int, @mp_room varchar(60), @mp_clerk varchar(5), @mp_Continue smallint,
	@mp_success tinyint OUTPUT
AS
BEGIN
	-- Checks the register out; refused (0) while the account has open items unless @mp_Continue = 1.
	SET @mp_success = 0
	IF NOT EXISTS (SELECT * FROM register WHERE register = @mp_register AND status = 'I') RETURN
	IF @mp_Continue = 0 AND EXISTS (SELECT * FROM trans WHERE acct = @mp_acct AND status = 0) RETURN
	UPDATE register SET status = 'O', olddptdate = dptdate, dptdate = getdate(), outclerk = @mp_clerk
	WHERE register = @mp_register
	IF NOT EXISTS (SELECT * FROM register WHERE room = @mp_room AND status = 'I')
		UPDATE room SET status = 'VD' WHERE room = @mp_room
	IF NOT EXISTS (SELECT * FROM register WHERE acct = @mp_acct AND status = 'I')
		UPDATE account SET status = 'O' WHERE acct = @mp_acct
	SET @mp_success = 1
END
GO
-- CheckOutAutoTxToTaMainDA:int
CREATE PROCEDURE hy2005_cashier_p_CheckOut_TxCompany
	@mp_acct int, @mp_register int, @mp_clerk varchar(5), @mp_success int OUTPUT
AS
BEGIN
	-- Carries the register's open items over to the company (front-desk) account its folio names.
	DECLARE @to int
	SELECT @mp_success = 0, @to = 0
	SELECT @to = txtocompanyacct FROM folio WHERE acct = @mp_acct AND txtocompanyacct <> 0
	IF @to = 0 RETURN
	UPDATE trans SET txfracct = acct, txfraccttype = accttype, txfrregister = register, txfrfolio = folio,
		acct = @to, accttype = 3, register = 0, folio = 'A'
	WHERE acct = @mp_acct AND register = @mp_register AND status = 0
	SET @mp_success = 1
END
GO
-- CancelCheckOutRoomDA:int
CREATE PROCEDURE hy2005_cashier_p_cancelcheckout
	@mp_register int, @mp_room varchar(10), @mp_clerk varchar(5), @mp_module nvarchar(60),
	@mp_success tinyint OUTPUT
AS
BEGIN
	-- Takes a check-out back; refused (0) when someone else is now in the room.
	SET @mp_success = 0
	IF NOT EXISTS (SELECT * FROM register WHERE register = @mp_register AND status = 'O') RETURN
	IF EXISTS (SELECT * FROM register WHERE room = @mp_room AND status = 'I' AND register <> @mp_register) RETURN
	UPDATE register SET status = 'I', dptdate = olddptdate WHERE register = @mp_register
	UPDATE account SET status = 'I' WHERE acct = (SELECT acct FROM register WHERE register = @mp_register)
	UPDATE room SET status = 'OC' WHERE room = @mp_room
	SET @mp_success = 1
END
GO
-- CancelCheckOutRoomForceDA:int
CREATE PROCEDURE hy2005_cashier_p_cancelcheckout_forced
	@mp_register int, @mp_room varchar(10), @mp_clerk varchar(5), @mp_module nvarchar(60),
	@mp_success tinyint OUTPUT
AS
BEGIN
	-- Takes a check-out back whoever is in the room now.
	SET @mp_success = 0
	IF NOT EXISTS (SELECT * FROM register WHERE register = @mp_register AND status = 'O') RETURN
	UPDATE register SET status = 'I', dptdate = olddptdate WHERE register = @mp_register
	UPDATE account SET status = 'I' WHERE acct = (SELECT acct FROM register WHERE register = @mp_register)
	UPDATE room SET status = 'OC' WHERE room = @mp_room
	SET @mp_success = 1
END
GO
-- GetForeordainRoomFeeDA:string[]
CREATE PROCEDURE hy2005_cashier_p_calpresettlermfee
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_room varchar(10), @mp_addrmfee tinyint,
	@mp_predays int, @mp_clerk varchar(5), @mp_presettlermfee varchar(30) OUTPUT,
	@mp_allsettlefee varchar(30) OUTPUT, @mp_success tinyint OUTPUT
AS
BEGIN
	-- Room fee for @mp_predays days paid in advance (@mp_addrmfee 0 none, 1 full day, 2 half day)
	-- and the total to settle: the account's open balance plus that fee.
	DECLARE @rate money, @fee money, @bal money
	SET @mp_success = 0
	SELECT @rate = rmfee FROM register WHERE register = @mp_register
	IF @rate IS NULL RETURN
	SET @fee = CASE @mp_addrmfee WHEN 0 THEN 0 WHEN 2 THEN @rate / 2 ELSE @rate END * @mp_predays
	SELECT @bal = isnull(sum(amount), 0) FROM trans WHERE acct = @mp_acct AND status = 0
	SELECT @mp_presettlermfee = cast(@fee AS varchar(30)), @mp_allsettlefee = cast(@bal + @fee AS varchar(30)), @mp_success = 1
END
GO
-- PreCalRmFeeDA:string[]
CREATE PROCEDURE hy2005_cashier_p_YuJie_insertTransTemp
	@mp_acct int, @mp_accttype int, @mp_register int, @mp_room varchar(10), @mp_addRmFeeMark int,
	@mp_preDays int, @mp_clerk varchar(5), @mp_userid varchar(30), @mp_preCalRmFee float OUTPUT,
	@mp_success int OUTPUT
AS
BEGIN
	-- Prepares the room fee of a pre-settle as a temporary item of this clerk and user.
	DECLARE @rate money, @code smallint
	SELECT @mp_success = 0, @mp_preCalRmFee = 0
	SELECT @rate = rmfee FROM register WHERE register = @mp_register
	IF @rate IS NULL RETURN
	SELECT @code = cast(value AS smallint) FROM systeminfo WHERE code = 'RmFeeCode'
	DELETE FROM trans_temp WHERE register = @mp_register AND clerk = @mp_clerk AND userid = @mp_userid
	SET @mp_preCalRmFee = CASE @mp_addRmFeeMark WHEN 0 THEN 0 WHEN 2 THEN @rate / 2 ELSE @rate END * @mp_preDays
	IF @mp_preCalRmFee <> 0
		INSERT INTO trans_temp (register, acct, accttype, room, transcode, amount, clerk, userid)
		VALUES (@mp_register, @mp_acct, @mp_accttype, @mp_room, @code, @mp_preCalRmFee, @mp_clerk, @mp_userid)
	SET @mp_success = 1
END
GO
-- DeleteTransTempDA:void
CREATE PROCEDURE hy2005_cashier_p_YuJie_deleteTransTemp
	@mp_register int, @mp_clerk varchar(5), @mp_userid varchar(30)
AS
BEGIN
	DELETE FROM trans_temp WHERE register = @mp_register AND clerk = @mp_clerk AND userid = @mp_userid
END
GO
-- IsExistTransferRelationForFolioDA:int
CREATE PROCEDURE hy2005_cashier_p_YuJie_IfExistTansferRelationsForFolio
	@mp_acct int, @mp_accttype int, @mp_code varchar(1)
AS
BEGIN
	SELECT count(*) FROM folio WHERE acct = @mp_acct AND code = @mp_code
		AND (txtoregister <> 0 OR txtogrpacct <> 0 OR txtocompanyacct <> 0 OR txtoaracct <> 0 OR txtomemcardno <> '')
END
GO
-- GetPreReceiptListDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_YuJie_preReceiptList
	@mp_acct int, @mp_accttype int, @mp_register int
AS
BEGIN
	SELECT receiptno, acct, register, room, amount, completedate, clerk, status FROM receipt
	WHERE acct = @mp_acct AND register = @mp_register AND kind = 'P' ORDER BY receiptno
END
GO
-- OperBackPreSettledDA:int
CREATE PROCEDURE hy2005_cashier_p_YuJie_backPreSettle
	@mp_acct int, @mp_register int, @mp_invoice int, @mp_newDate datetime, @mp_addRmFeeMark int,
	@mp_room varchar(10), @mp_clerk varchar(5), @mp_success int OUTPUT
AS
BEGIN
	-- Takes a pre-settle back: its items open again (the room fee it charged, marked by refer2 =
	-- its receipt number, is dropped when @mp_addRmFeeMark = 1), the receipt is cancelled and the
	-- departure date becomes @mp_newDate.
	SET @mp_success = 0
	IF NOT EXISTS (SELECT * FROM receipt WHERE receiptno = @mp_invoice AND acct = @mp_acct AND kind = 'P' AND status = 0) RETURN
	IF @mp_addRmFeeMark = 1
		DELETE FROM trans WHERE receiptno = @mp_invoice
			AND transcode = (SELECT cast(value AS smallint) FROM systeminfo WHERE code = 'RmFeeCode')
			AND refer2 = cast(@mp_invoice AS varchar(12))
	UPDATE trans SET status = 0, receiptno = 0 WHERE receiptno = @mp_invoice
	UPDATE receipt SET status = 1 WHERE receiptno = @mp_invoice
	UPDATE register SET dptdate = @mp_newDate, addrmfee = 0 WHERE register = @mp_register
	SET @mp_success = 1
END
GO
-- GetMaxCompleteDateFromReceiptDA:string
CREATE PROCEDURE hy2005_cashier_p_YuJie_getMaxReceiptNoCompleteDate
	@mp_register int
AS
BEGIN
	SELECT max(completedate) FROM receipt WHERE register = @mp_register AND kind = 'P' AND status = 0
END
GO
-- GetBatchGstListDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_getcheckoutacctlist
	@mp_room varchar(100), @mp_gstame varchar(100), @mp_grpname varchar(60), @mp_arrdate1 varchar(10),
	@mp_arrdate2 varchar(10), @mp_dptdate1 varchar(10), @mp_dptdate2 varchar(10),
	@mp_status varchar(20), @mp_acct int, @mp_register int, @mp_accttype tinyint,
	@mp_sqlstr varchar(3000)
AS
BEGIN
	-- Every filter left '' (or 0 for the numbers) matches all. @mp_sqlstr (a WHERE text of the
	-- screen) is not run: this database takes no dynamic SQL.
	SELECT a.acct, a.accttype, r.register, r.room, a.name, a.status, r.arrdate, r.dptdate, g.name AS grpname
	FROM account a LEFT JOIN register r ON r.acct = a.acct LEFT JOIN account g ON g.acct = a.grpacct
	WHERE (@mp_room = '' OR r.room = @mp_room) AND (@mp_gstame = '' OR a.name LIKE '%' + @mp_gstame + '%')
		AND (@mp_grpname = '' OR g.name LIKE '%' + @mp_grpname + '%')
		AND (@mp_arrdate1 = '' OR convert(char(10), r.arrdate, 120) >= @mp_arrdate1)
		AND (@mp_arrdate2 = '' OR convert(char(10), r.arrdate, 120) <= @mp_arrdate2)
		AND (@mp_dptdate1 = '' OR convert(char(10), r.dptdate, 120) >= @mp_dptdate1)
		AND (@mp_dptdate2 = '' OR convert(char(10), r.dptdate, 120) <= @mp_dptdate2)
		AND (@mp_status = '' OR a.status = @mp_status) AND (@mp_acct = 0 OR a.acct = @mp_acct)
		AND (@mp_register = 0 OR r.register = @mp_register) AND (@mp_accttype = 0 OR a.accttype = @mp_accttype)
	ORDER BY a.acct
END
GO
-- IfAddRoomFeeDA:int
CREATE PROCEDURE hy2005_cashier_p_IfAddRmFee
	@strRegister int
AS
BEGIN
	-- Room fee items of the stay for the current hotel date, whether still on its account or
	-- already passed on to another one.
	SELECT count(*) FROM trans WHERE (register = @strRegister OR txfrregister = @strRegister) AND status <> 2
		AND transcode = (SELECT cast(value AS smallint) FROM systeminfo WHERE code = 'RmFeeCode')
		AND bdate = (SELECT value FROM systeminfo WHERE code = 'HotelDate')
END
GO
-- IfAddHourRoomFeeDA:int
CREATE PROCEDURE hy2005_cashier_p_IfHourRoom
	@strRegister int
AS
BEGIN
	SELECT hourroom FROM register WHERE register = @strRegister
END
GO
-- GetSumFeeByItemSelDA:DataSet
CREATE PROCEDURE hy2005_Cashier_P_GetSumFeeByItemSel
	@strRegisterList varchar(8000), @strSerialList varchar(8000)
AS
BEGIN
	SELECT t.transcode, c.descp, sum(t.amount) AS amount FROM trans t JOIN trncfg c ON c.transcode = t.transcode
	WHERE ',' + @strSerialList + ',' LIKE '%,' + cast(t.serial AS varchar(12)) + ',%' AND (@strRegisterList = '' OR ',' + @strRegisterList + ',' LIKE '%,' + cast(t.register AS varchar(12)) + ',%')
	GROUP BY t.transcode, c.descp ORDER BY t.transcode
END
GO
-- GetSerialListByItemListDA:DataSet
CREATE PROCEDURE hy2005_Cashier_P_GetSerialListByItemList
	@strFolio varchar(1), @strRoom varchar(6), @strRegister int, @strWholeSerial varchar(8000)
AS
BEGIN
	SELECT serial FROM trans WHERE register = @strRegister AND folio = @strFolio AND status = 0
		AND ',' + @strWholeSerial + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%' ORDER BY serial
END
GO
-- GetCheckOutNoAddRoomFeeDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_getcheckou_noaddrmfee
	@mp_clerk varchar(4)
AS
BEGIN
	SELECT register, acct, room, name, arrdate, dptdate FROM register
	WHERE status = 'O' AND outclerk = @mp_clerk AND addrmfee = 0 ORDER BY register
END
GO

-- ==== Posting, room fees, currency, trans codes ====
-- inCashierPostTransDA:string[]
CREATE PROCEDURE hy2005_cashier_p_posttrans
	@p_acct int, @p_register int, @p_accttype tinyint, @p_room varchar(10), @p_date varchar(20),
	@p_refer varchar(30), @p_transcode smallint, @p_subtranscode smallint, @p_amount varchar(30),
	@p_totalcomm varchar(30), @p_folio varchar(1), @p_remarks nvarchar(100), @p_ignore tinyint,
	@p_clerk varchar(5), @p_module nvarchar(60), @mp_success tinyint OUTPUT, @mp_transerial int OUTPUT,
	@p_opt1 int, @p_opt2 int, @p_opt3 int, @p_opt4 int, @p_opt5 int, @p_opt6 int,
	@mp_realacct int OUTPUT, @mp_realregister int OUTPUT, @mp_realaccttype tinyint OUTPUT,
	@p_text1 varchar(30), @p_text2 varchar(30), @mp_transfercomm varchar(200) OUTPUT
AS
BEGIN
	-- Posts one item. Unless @p_ignore = 1, a folio that passes its items on to another account
	-- (txtoregister, txtogrpacct, txtocompanyacct, txtoaracct) sends the item there: the real
	-- account comes back in the outputs and @mp_transfercomm names it. Refused (0) for an account
	-- that is not in house or is frozen, and for an unknown code. @p_opt1..6 and @p_text1..2 are
	-- the fixed slots the caller fills with constants.
	DECLARE @type varchar(3), @amt money, @fr int, @fg int, @fc int, @far int, @ff varchar(1), @bdate varchar(10), @src varchar(1)
	SELECT @mp_success = 0, @mp_transerial = 0, @mp_realacct = @p_acct, @mp_realregister = @p_register,
		@mp_realaccttype = @p_accttype, @mp_transfercomm = ''
	IF NOT EXISTS (SELECT * FROM account WHERE acct = @p_acct AND status = 'I' AND frozen = 0) RETURN
	SELECT @type = type FROM trncfg WHERE transcode = @p_transcode
	IF @type IS NULL RETURN
	SET @amt = cast(@p_amount AS money)
	IF @type <> 'D' SET @amt = -@amt
	SELECT @fr = txtoregister, @fg = txtogrpacct, @fc = txtocompanyacct, @far = txtoaracct, @ff = txtofolio
	FROM folio WHERE acct = @p_acct AND code = @p_folio AND txtype <> 0
	IF @p_ignore = 0 AND @fr <> 0
		SELECT @mp_realacct = acct, @mp_realregister = register, @mp_realaccttype = 1 FROM register WHERE register = @fr
	IF @p_ignore = 0 AND @mp_realacct = @p_acct AND @fg <> 0
		SELECT @mp_realacct = @fg, @mp_realregister = 0, @mp_realaccttype = 2
	IF @p_ignore = 0 AND @mp_realacct = @p_acct AND @fc <> 0
		SELECT @mp_realacct = @fc, @mp_realregister = 0, @mp_realaccttype = 3
	IF @p_ignore = 0 AND @mp_realacct = @p_acct AND @far <> 0
		SELECT @mp_realacct = @far, @mp_realregister = 0, @mp_realaccttype = 4
	SET @src = @p_folio
	IF @mp_realacct <> @p_acct
		SELECT @mp_transfercomm = 'transferred to account ' + cast(@mp_realacct AS varchar(12)),
			@p_folio = CASE WHEN isnull(@ff, '') = '' THEN 'A' ELSE @ff END
	IF isnull(@p_date, '') = '' SELECT @bdate = value FROM systeminfo WHERE code = 'HotelDate'
	ELSE SET @bdate = left(@p_date, 10)
	INSERT INTO trans (acct, accttype, register, room, folio, transcode, subtranscode, amount, refer, comment,
		clerk, module, bdate, txfracct, txfraccttype, txfrregister, txfrfolio)
	VALUES (@mp_realacct, @mp_realaccttype, @mp_realregister, @p_room, @p_folio, @p_transcode, @p_subtranscode,
		@amt, @p_refer, @p_remarks, @p_clerk, @p_module, @bdate,
		CASE WHEN @mp_realacct <> @p_acct THEN @p_acct ELSE 0 END,
		CASE WHEN @mp_realacct <> @p_acct THEN @p_accttype ELSE 0 END,
		CASE WHEN @mp_realacct <> @p_acct THEN @p_register ELSE 0 END,
		CASE WHEN @mp_realacct <> @p_acct THEN @src ELSE '' END)
	SELECT @mp_transerial = SCOPE_IDENTITY(), @mp_success = 1
END
GO
-- inCashierCanPostTransDA:string[]
CREATE PROCEDURE hy2005_cashier_p_canposttrans
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_amount varchar(30), @mp_transcode int,
	@mp_clerk varchar(5), @mp_success tinyint OUTPUT, @mp_canpostamount varchar(30) OUTPUT
AS
BEGIN
	-- Credit check: an account with a credit limit may carry open items up to that limit
	-- (0 = no limit); @mp_canpostamount is what may still be posted.
	DECLARE @credit money, @bal money
	SELECT @credit = credit FROM account WHERE acct = @mp_acct
	IF @credit IS NULL
	BEGIN
		SELECT @mp_success = 0, @mp_canpostamount = '0'
		RETURN
	END
	SELECT @bal = isnull(sum(amount), 0) FROM trans WHERE acct = @mp_acct AND status = 0
	IF @credit = 0
		SELECT @mp_success = 1, @mp_canpostamount = @mp_amount
	ELSE
		SELECT @mp_success = CASE WHEN @bal + cast(@mp_amount AS money) <= @credit THEN 1 ELSE 0 END,
			@mp_canpostamount = cast(@credit - @bal AS varchar(30))
END
GO
-- GetHourRoomFeeDA:string[]
CREATE PROCEDURE hy2005_cashier_p_HourRmFee_calculate
	@mp_room varchar(10), @mp_totalminutes int, @mp_clerk varchar(5), @mp_Rmfee varchar(50) OUTPUT,
	@mp_success tinyint OUTPUT
AS
BEGIN
	-- Hour room fee: the room's hour rate for every started hour.
	DECLARE @rate money
	SELECT @rate = hourrate FROM room WHERE room = @mp_room
	IF @rate IS NULL
	BEGIN
		SELECT @mp_success = 0, @mp_Rmfee = '0'
		RETURN
	END
	SELECT @mp_Rmfee = cast(@rate * ceiling(@mp_totalminutes / 60.0) AS varchar(50)), @mp_success = 1
END
GO
-- TransPostRoomFeeDA:string[]
CREATE PROCEDURE hy2005_cashier_p_postrmfee
	@mp_acct int, @mp_register int, @mp_room varchar(10), @mp_realrmfee varchar(30),
	@mp_rmfee varchar(30), @mp_addrmfee tinyint, @mp_clerk varchar(5), @mp_module nvarchar(60),
	@mp_success tinyint OUTPUT, @mp_transfercomm varchar(200) OUTPUT
AS
BEGIN
	-- Posts the room fee: the real rate, halved for @mp_addrmfee = 2; the rack rate goes in refer.
	DECLARE @code smallint, @fee money
	SELECT @mp_success = 0, @mp_transfercomm = ''
	IF NOT EXISTS (SELECT * FROM register WHERE register = @mp_register AND acct = @mp_acct) RETURN
	SELECT @code = cast(value AS smallint) FROM systeminfo WHERE code = 'RmFeeCode'
	SET @fee = cast(@mp_realrmfee AS money)
	IF @mp_addrmfee = 2 SET @fee = @fee / 2
	INSERT INTO trans (acct, accttype, register, room, transcode, amount, refer, clerk, module, bdate)
	SELECT @mp_acct, accttype, @mp_register, @mp_room, @code, @fee, @mp_rmfee, @mp_clerk, @mp_module,
		(SELECT value FROM systeminfo WHERE code = 'HotelDate')
	FROM account WHERE acct = @mp_acct
	UPDATE register SET addrmfee = @mp_addrmfee WHERE register = @mp_register
	SET @mp_success = 1
END
GO
-- GetRoomFeeTransCodeForGstDA:string
CREATE PROCEDURE hy2005_cashier_p_GetGstRmFeeTransCode
	@mp_register int
AS
BEGIN
	SELECT value FROM systeminfo WHERE code = CASE WHEN (SELECT hourroom FROM register WHERE register = @mp_register) = 1
		THEN 'HourRmFeeCode' ELSE 'RmFeeCode' END
END
GO
-- GetRoomFeeForGstDA:string
CREATE PROCEDURE hy2005_cashier_p_GetGstRmFee
	@mp_register int, @mp_realrmfee varchar(30), @mp_rmfee varchar(30), @mp_addrmfee tinyint
AS
BEGIN
	-- The room fee to post now: the real rate given (else the register's rate), halved for
	-- @mp_addrmfee = 2, nothing for 0.
	DECLARE @fee money
	IF isnull(@mp_realrmfee, '') <> '' SET @fee = cast(@mp_realrmfee AS money)
	ELSE SELECT @fee = rmfee FROM register WHERE register = @mp_register
	SELECT CASE @mp_addrmfee WHEN 0 THEN 0 WHEN 2 THEN @fee / 2 ELSE @fee END
END
GO
-- DeleteRoomFee_TempDA:void
CREATE PROCEDURE hy2005_cashier_p_DelRoomFee_Temp
	@mp_acct int, @mp_accttype tinyint, @mp_register int, @mp_clerk varchar(50)
AS
BEGIN
	DELETE FROM trans_temp WHERE acct = @mp_acct AND register = @mp_register AND clerk = @mp_clerk
END
GO
-- InsertPrnPostTempTableDA:void
CREATE PROCEDURE hy2005_cashier_p_insertPrnPostTemp
	@mp_transcode smallint, @mp_amount varchar(30), @mp_refer varchar(30), @mp_comment nvarchar(100),
	@mp_clerk varchar(4), @mp_userid varchar(128), @mp_Acct int, @mp_AcctType tinyint, @mp_Register int,
	@mp_IsAR tinyint
AS
BEGIN
	INSERT INTO prnposttemp (transcode, amount, refer, comment, clerk, userid, acct, accttype, register, isar)
	VALUES (@mp_transcode, @mp_amount, @mp_refer, @mp_comment, @mp_clerk, @mp_userid, @mp_Acct, @mp_AcctType, @mp_Register, @mp_IsAR)
END
GO
-- GetTrnCfgCodeBySystemInforDA:string[]
CREATE PROCEDURE hy2005_cashier_p_GetTrnCfgCodeBySystemInfor
	@mp_strquery varchar(30), @mp_returnCode varchar(10) OUTPUT, @mp_returnDescp varchar(30) OUTPUT
AS
BEGIN
	-- The transaction code that system setting @mp_strquery names, with its description.
	SELECT @mp_returnCode = '', @mp_returnDescp = ''
	SELECT @mp_returnCode = cast(transcode AS varchar(10)), @mp_returnDescp = descp FROM trncfg
	WHERE transcode = (SELECT cast(value AS smallint) FROM systeminfo WHERE code = @mp_strquery)
END
GO
-- GetTrnCfgDescpByCodeDA:string[]
CREATE PROCEDURE hy2005_cashier_p_GetTrnCfgDescpByCode
	@mp_Code smallint, @mp_RunType varchar(1), @mp_Descp varchar(100) OUTPUT,
	@mp_Type varchar(3) OUTPUT, @mp_ExCode varchar(3) OUTPUT
AS
BEGIN
	SELECT @mp_Descp = descp, @mp_Type = type, @mp_ExCode = excode FROM trncfg
	WHERE transcode = @mp_Code AND (@mp_RunType = '' OR runtype = @mp_RunType)
END
GO
-- GetLongShortFeeDA:string[]
CREATE PROCEDURE hy2005_cashier_p_GetLongShortFee
	@mp_Code smallint OUTPUT, @mp_Descp nvarchar(60) OUTPUT
AS
BEGIN
	-- The code (and its description) that setting 'LongShortFee' names for long and short stays.
	SELECT @mp_Code = transcode, @mp_Descp = descp FROM trncfg
	WHERE transcode = (SELECT cast(value AS smallint) FROM systeminfo WHERE code = 'LongShortFee')
END
GO
-- GetAmountByForeignDA:string[]
CREATE PROCEDURE hy2005_ar_p_getamount_forforeign
	@mp_transcode int, @mp_foreignamount varchar(30), @mp_amount varchar(30) OUTPUT,
	@mp_ExCode varchar(30) OUTPUT, @mp_ExRate varchar(30) OUTPUT, @mp_register int
AS
BEGIN
	-- Local amount of a foreign-currency amount paid with code @mp_transcode (rate 1 without a currency).
	DECLARE @rate float
	SELECT @mp_ExCode = t.excode, @rate = e.exrate FROM trncfg t JOIN exchange e ON e.excode = t.excode
	WHERE t.transcode = @mp_transcode
	IF @rate IS NULL SELECT @rate = 1, @mp_ExCode = ''
	SELECT @mp_ExRate = cast(@rate AS varchar(30)),
		@mp_amount = cast(round(cast(@mp_foreignamount AS float) * @rate, 2) AS varchar(30))
END
GO
-- GetAmountForeignByRmbDA:string[]
CREATE PROCEDURE hy2005_ar_p_getforeignamount_forRMB
	@mp_transcode int, @mp_amount varchar(30), @mp_ExCode varchar(30) OUTPUT,
	@mp_ExRate varchar(30) OUTPUT, @mp_foreignamount varchar(30) OUTPUT, @mp_register int
AS
BEGIN
	-- Foreign-currency amount of a local amount for code @mp_transcode (rate 1 without a currency).
	DECLARE @rate float
	SELECT @mp_ExCode = t.excode, @rate = e.exrate FROM trncfg t JOIN exchange e ON e.excode = t.excode
	WHERE t.transcode = @mp_transcode
	IF @rate IS NULL SELECT @rate = 1, @mp_ExCode = ''
	SELECT @mp_ExRate = cast(@rate AS varchar(30)),
		@mp_foreignamount = cast(round(cast(@mp_amount AS float) / @rate, 2) AS varchar(30))
END
GO

-- ==== Transfers (front / AR / auto / merge) ====
-- inCashierTransferToFrontDA:int[], HeZhangTransferToFrontDA:string[]
CREATE PROCEDURE hy2005_cashier_p_tranfertofront
	@p_acct int, @p_register int, @p_accttype tinyint, @p_room varchar(10), @p_folio varchar(1),
	@p_txtype tinyint, @p_autotranfer tinyint, @p_txtoacct int, @p_txtoregister int,
	@p_txtotype tinyint, @p_txtofolio varchar(1), @p_remarks nvarchar(100), @p_type smallint,
	@p_seriallist varchar(8000), @p_selectdebit varchar(30), @p_selectdeposit varchar(30),
	@p_selectpayment varchar(30), @p_clerk varchar(5), @p_userid varchar(30), @p_module nvarchar(60),
	@mp_success tinyint OUTPUT, @mp_receiptno int OUTPUT
AS
BEGIN
	-- Moves the selected open items to account @p_txtoacct (register @p_txtoregister, folio
	-- @p_txtofolio, default 'A') under a new transfer receipt; each item keeps where it came from
	-- (txfr*) so that the receipt can be cancelled. Refused (0) when nothing is selected or the
	-- target account is not in house.
	DECLARE @sum money
	SELECT @mp_success = 0, @mp_receiptno = 0
	IF NOT EXISTS (SELECT * FROM account WHERE acct = @p_txtoacct AND status = 'I') RETURN
	IF NOT EXISTS (SELECT * FROM trans WHERE status = 0 AND acct = @p_acct
		AND ((@p_seriallist <> '' AND ',' + @p_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@p_seriallist = '' AND folio = @p_folio))) RETURN
	SELECT @sum = sum(amount) FROM trans WHERE status = 0 AND acct = @p_acct
		AND ((@p_seriallist <> '' AND ',' + @p_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@p_seriallist = '' AND folio = @p_folio))
	INSERT INTO receipt (acct, accttype, register, room, kind, amount, clerk, userid, comment, txtoacct)
	VALUES (@p_acct, @p_accttype, @p_register, @p_room, 'T', @sum, @p_clerk, @p_userid, @p_remarks, @p_txtoacct)
	SET @mp_receiptno = SCOPE_IDENTITY()
	UPDATE trans SET txfrreceipt = @mp_receiptno, txfracct = acct, txfraccttype = accttype, txfrregister = register,
		txfrfolio = folio, acct = @p_txtoacct, accttype = @p_txtotype, register = @p_txtoregister,
		folio = CASE WHEN isnull(@p_txtofolio, '') = '' THEN 'A' ELSE @p_txtofolio END
	WHERE status = 0 AND acct = @p_acct
		AND ((@p_seriallist <> '' AND ',' + @p_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@p_seriallist = '' AND folio = @p_folio))
	SET @mp_success = 1
END
GO
-- inCashierTransferToArDA:int[]
CREATE PROCEDURE hy2005_cashier_p_tranfertoar
	@p_acct int, @p_register int, @p_accttype tinyint, @p_room varchar(10), @p_folio varchar(1),
	@p_autotranfer tinyint, @p_txtoaracct int, @p_remarks nvarchar(100), @p_type smallint,
	@p_seriallist varchar(8000), @p_selectdebit varchar(30), @p_selectdeposit varchar(30),
	@p_selectpayment varchar(30), @p_clerk varchar(5), @p_userid varchar(30), @p_module nvarchar(60),
	@mp_success tinyint OUTPUT, @mp_receiptno int OUTPUT
AS
BEGIN
	-- Moves the selected open items to AR account @p_txtoaracct under a new AR receipt.
	DECLARE @sum money
	SELECT @mp_success = 0, @mp_receiptno = 0
	IF NOT EXISTS (SELECT * FROM account WHERE acct = @p_txtoaracct AND accttype = 4) RETURN
	IF NOT EXISTS (SELECT * FROM trans WHERE status = 0 AND acct = @p_acct
		AND ((@p_seriallist <> '' AND ',' + @p_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@p_seriallist = '' AND folio = @p_folio))) RETURN
	SELECT @sum = sum(amount) FROM trans WHERE status = 0 AND acct = @p_acct
		AND ((@p_seriallist <> '' AND ',' + @p_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@p_seriallist = '' AND folio = @p_folio))
	INSERT INTO receipt (acct, accttype, register, room, kind, amount, clerk, userid, comment, txtoacct)
	VALUES (@p_acct, @p_accttype, @p_register, @p_room, 'A', @sum, @p_clerk, @p_userid, @p_remarks, @p_txtoaracct)
	SET @mp_receiptno = SCOPE_IDENTITY()
	UPDATE trans SET txfrreceipt = @mp_receiptno, txfracct = acct, txfraccttype = accttype, txfrregister = register,
		txfrfolio = folio, acct = @p_txtoaracct, accttype = 4, register = 0, folio = 'A'
	WHERE status = 0 AND acct = @p_acct
		AND ((@p_seriallist <> '' AND ',' + @p_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@p_seriallist = '' AND folio = @p_folio))
	SET @mp_success = 1
END
GO
-- JieZhangAutoTrTransferDA:int[]
CREATE PROCEDURE hy2005_cashier_p_autotransfer
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_room varchar(10), @mp_folio varchar(1),
	@mp_clerk varchar(5), @mp_userid varchar(30), @mp_module nvarchar(60), @mp_success tinyint OUTPUT,
	@mp_receiptno int OUTPUT
AS
BEGIN
	-- Moves the folio's open items to the account the folio passes its items on to.
	DECLARE @to int, @tot tinyint, @tor int, @tf varchar(1), @fr int, @fg int, @fc int, @far int, @sum money
	SELECT @mp_success = 0, @mp_receiptno = 0, @to = 0
	SELECT @fr = txtoregister, @fg = txtogrpacct, @fc = txtocompanyacct, @far = txtoaracct, @tf = txtofolio
	FROM folio WHERE acct = @mp_acct AND code = @mp_folio AND txtype <> 0
	IF @fr <> 0 SELECT @to = acct, @tot = 1, @tor = register FROM register WHERE register = @fr
	IF @to = 0 AND @fg <> 0 SELECT @to = @fg, @tot = 2, @tor = 0
	IF @to = 0 AND @fc <> 0 SELECT @to = @fc, @tot = 3, @tor = 0
	IF @to = 0 AND @far <> 0 SELECT @to = @far, @tot = 4, @tor = 0
	IF @to = 0 RETURN
	IF NOT EXISTS (SELECT * FROM trans WHERE status = 0 AND acct = @mp_acct AND folio = @mp_folio) RETURN
	SELECT @sum = sum(amount) FROM trans WHERE status = 0 AND acct = @mp_acct AND folio = @mp_folio
	INSERT INTO receipt (acct, accttype, register, room, kind, amount, clerk, userid, txtoacct)
	VALUES (@mp_acct, @mp_accttype, @mp_register, @mp_room, 'T', @sum, @mp_clerk, @mp_userid, @to)
	SET @mp_receiptno = SCOPE_IDENTITY()
	UPDATE trans SET txfrreceipt = @mp_receiptno, txfracct = acct, txfraccttype = accttype, txfrregister = register,
		txfrfolio = folio, acct = @to, accttype = @tot, register = @tor,
		folio = CASE WHEN isnull(@tf, '') = '' THEN 'A' ELSE @tf END
	WHERE status = 0 AND acct = @mp_acct AND folio = @mp_folio
	SET @mp_success = 1
END
GO
-- GetTransferTotalAmountDA:string[]
CREATE PROCEDURE hy2005_cashier_p_GettranferTotalamount
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_amount varchar(30), @mp_folio varchar(1),
	@mp_clerk varchar(5), @mp_success tinyint OUTPUT, @mp_canpostamount varchar(30) OUTPUT
AS
BEGIN
	-- A transfer may move at most the folio's open balance.
	DECLARE @bal money
	SELECT @bal = isnull(sum(amount), 0) FROM trans WHERE acct = @mp_acct AND folio = @mp_folio AND status = 0
	SELECT @mp_success = CASE WHEN cast(@mp_amount AS money) <= @bal THEN 1 ELSE 0 END,
		@mp_canpostamount = cast(@bal AS varchar(30))
END
GO
-- GetAutoTransferTotalAmountDA:string[]
CREATE PROCEDURE hy2005_cashier_p_GetautotranferTotalamount
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_folio varchar(1), @mp_amount varchar(30),
	@mp_clerk varchar(5), @mp_success tinyint OUTPUT, @mp_canpostamount varchar(30) OUTPUT
AS
BEGIN
	-- The folio's totalcomm caps what it passes on automatically ('' = no cap); what it has
	-- already passed on counts against the cap.
	DECLARE @cap varchar(30), @done money
	SELECT @cap = totalcomm FROM folio WHERE acct = @mp_acct AND code = @mp_folio
	IF isnull(@cap, '') = ''
	BEGIN
		SELECT @mp_success = 1, @mp_canpostamount = @mp_amount
		RETURN
	END
	SELECT @done = isnull(sum(amount), 0) FROM trans WHERE txfracct = @mp_acct AND txfrfolio = @mp_folio AND status <> 2
	SELECT @mp_success = CASE WHEN cast(@mp_amount AS money) <= cast(@cap AS money) - @done THEN 1 ELSE 0 END,
		@mp_canpostamount = cast(cast(@cap AS money) - @done AS varchar(30))
END
GO
-- GetTransFolioListForAutoTransDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_GetAutoTransFolioList
	@mp_Acct int, @mp_AcctType tinyint
AS
BEGIN
	SELECT code, descp, txtoregister, txtogrpacct, txtocompanyacct, txtoaracct, txtomemcardno, txtofolio, txtype, totalcomm
	FROM folio WHERE acct = @mp_Acct AND txtype <> 0 ORDER BY code
END
GO
-- IfFrontAutoTransferDA:int
CREATE PROCEDURE hy2005_cashier_p_trans_writeoff_if
	@mp_serial int
AS
BEGIN
	-- 1 when the item came to its account by a transfer.
	SELECT count(*) FROM trans WHERE serial = @mp_serial AND txfracct <> 0
END
GO
-- GetTxTransGstNameByAcctDA:string
CREATE PROCEDURE hy2005_cashier_p_GetTxTransGstInfo
	@mp_acct int, @mp_accttype varchar(1), @mp_register int
AS
BEGIN
	SELECT isnull((SELECT name FROM register WHERE register = @mp_register AND acct = @mp_acct),
		(SELECT name FROM account WHERE acct = @mp_acct))
END
GO
-- GetParamByTransGstAcctDA:string
CREATE PROCEDURE hy2005_cashier_p_getparambytrans
	@mp_acct int, @mp_accttype tinyint, @mp_register int
AS
BEGIN
	-- The account's shared (txtype 2) pass-on folio code.
	SELECT isnull((SELECT min(code) FROM folio WHERE acct = @mp_acct AND txtype = 2), '')
END
GO
-- IfExistAccountInTransByRegisterDA:int
CREATE PROCEDURE hy2005_cashier_p_IfExistTransItem
	@mp_register int
AS
BEGIN
	SELECT count(*) FROM trans WHERE register = @mp_register AND status = 0
END
GO
-- GetTransItemNumberDA:int
CREATE PROCEDURE hy2005_cashier_p_IfExistTransItem_GetNumber
	@mp_register int, @mp_acct int, @mp_accttype tinyint
AS
BEGIN
	SELECT count(*) FROM trans WHERE register = @mp_register AND acct = @mp_acct AND status = 0
END
GO
-- GetTransItemNumberByFolioDA:int
CREATE PROCEDURE hy2005_cashier_p_IfExistAccountInTransByFolio
	@mp_acct int, @mp_accttype tinyint, @mp_register int, @mp_folio varchar(1)
AS
BEGIN
	SELECT count(*) FROM trans WHERE register = @mp_register AND acct = @mp_acct AND folio = @mp_folio AND status = 0
END
GO

-- ==== Transaction maintenance & audit ====
-- RightMenuChangeFolioDA:int
CREATE PROCEDURE hy2005_cashier_p_trans_chgfolio
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_room varchar(10), @mp_folio1 varchar(1),
	@mp_folio2 varchar(1), @mp_isnewfolio tinyint, @mp_seriallist varchar(8000),
	@mp_selectdebit varchar(30), @mp_selectdeposit varchar(30), @mp_selectpayment varchar(30),
	@mp_module nvarchar(60), @mp_clerk varchar(5), @mp_success tinyint OUTPUT
AS
BEGIN
	-- Moves the selected open items (the serial list, or all of folio @mp_folio1) to folio
	-- @mp_folio2; @mp_isnewfolio = 1 opens that folio on the account first.
	SET @mp_success = 0
	IF @mp_isnewfolio = 1 AND NOT EXISTS (SELECT * FROM folio WHERE acct = @mp_acct AND code = @mp_folio2)
		INSERT INTO folio (acct, accttype, code, descp, register, clerk, module)
		VALUES (@mp_acct, @mp_accttype, @mp_folio2, isnull((SELECT descp FROM folioitem WHERE code = @mp_folio2), @mp_folio2),
			@mp_register, @mp_clerk, @mp_module)
	UPDATE trans SET folio = @mp_folio2
	WHERE status = 0 AND acct = @mp_acct AND ((@mp_seriallist <> '' AND ',' + @mp_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%')
		OR (@mp_seriallist = '' AND folio = @mp_folio1))
	IF @@ROWCOUNT > 0 SET @mp_success = 1
END
GO
-- RightMenuTransScribeDA:int
CREATE PROCEDURE hy2005_cashier_p_trans_scribe
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_room varchar(10), @mp_folio varchar(1),
	@mp_seriallist varchar(8000), @mp_auperson varchar(30), @mp_aureason nvarchar(100),
	@mp_selectdebit varchar(30), @mp_selectdeposit varchar(30), @mp_selectpayment varchar(30),
	@mp_module nvarchar(60), @mp_clerk varchar(5), @mp_success tinyint OUTPUT
AS
BEGIN
	-- Reverses (scribes) the selected open items: each gets a reversing item, and both leave
	-- the balance (status 2) with the authorising person and reason.
	SET @mp_success = 0
	IF NOT EXISTS (SELECT * FROM trans WHERE status = 0 AND acct = @mp_acct
		AND ((@mp_seriallist <> '' AND ',' + @mp_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@mp_seriallist = '' AND folio = @mp_folio))) RETURN
	INSERT INTO trans (acct, accttype, register, room, folio, transcode, subtranscode, amount, refer, comment,
		refer2, clerk, module, bdate, status, auperson, aureason)
	SELECT acct, accttype, register, room, folio, transcode, subtranscode, -amount, refer, comment,
		cast(serial AS varchar(30)), @mp_clerk, @mp_module, (SELECT value FROM systeminfo WHERE code = 'HotelDate'),
		2, @mp_auperson, @mp_aureason
	FROM trans WHERE status = 0 AND acct = @mp_acct
		AND ((@mp_seriallist <> '' AND ',' + @mp_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@mp_seriallist = '' AND folio = @mp_folio))
	UPDATE trans SET status = 2, auperson = @mp_auperson, aureason = @mp_aureason WHERE status = 0 AND acct = @mp_acct
		AND ((@mp_seriallist <> '' AND ',' + @mp_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@mp_seriallist = '' AND folio = @mp_folio))
	SET @mp_success = 1
END
GO
-- RightMenuTransUpdateCommentDA:int
CREATE PROCEDURE hy2005_cashier_p_trans_updatecomment
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_room varchar(10),
	@mp_comment1 nvarchar(100), @mp_comment2 nvarchar(100), @mp_refer1 varchar(30),
	@mp_refer2 varchar(30), @mp_seriallist varchar(8000), @mp_module nvarchar(60), @mp_clerk varchar(5),
	@mp_success tinyint OUTPUT
AS
BEGIN
	UPDATE trans SET comment = @mp_comment1, comment2 = @mp_comment2, refer = @mp_refer1, refer2 = @mp_refer2
	WHERE acct = @mp_acct AND ',' + @mp_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%'
	SET @mp_success = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END
END
GO
-- RightMenuTransWriteOffDA:int
CREATE PROCEDURE hy2005_cashier_p_trans_writeoff
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_room varchar(10), @mp_folio varchar(1),
	@mp_seriallist varchar(8000), @mp_auperson varchar(30), @mp_aureason nvarchar(100),
	@mp_selectdebit varchar(30), @mp_selectdeposit varchar(30), @mp_selectpayment varchar(30),
	@mp_module nvarchar(60), @mp_clerk varchar(5), @mp_success tinyint OUTPUT
AS
BEGIN
	-- Writes the selected open items off (status 3) with the authorising person and reason.
	UPDATE trans SET status = 3, auperson = @mp_auperson, aureason = @mp_aureason WHERE status = 0 AND acct = @mp_acct
		AND ((@mp_seriallist <> '' AND ',' + @mp_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@mp_seriallist = '' AND folio = @mp_folio))
	SET @mp_success = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END
END
GO
-- RightMenuCancelTxToReceiptDA:int
CREATE PROCEDURE hy2005_cashier_p_cancletxfrreceipt
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_room varchar(10), @mp_folio varchar(1),
	@mp_txfrreceipt int, @mp_txfracct int, @mp_txfraccttype tinyint, @mp_txfrfolio varchar(1),
	@mp_Auperson varchar(30), @mp_AuReason nvarchar(200), @mp_selectdebit varchar(30),
	@mp_selectdeposit varchar(30), @mp_selectpayment varchar(30), @mp_module nvarchar(60),
	@mp_clerk varchar(5), @mp_success tinyint OUTPUT
AS
BEGIN
	-- Cancels transfer receipt @mp_txfrreceipt: its items go back to the account, register and
	-- folio they came from. Refused (0) once any of them has been settled or changed there.
	SET @mp_success = 0
	IF NOT EXISTS (SELECT * FROM receipt WHERE receiptno = @mp_txfrreceipt AND status = 0 AND kind IN ('T', 'A')) RETURN
	IF EXISTS (SELECT * FROM trans WHERE txfrreceipt = @mp_txfrreceipt AND status <> 0) RETURN
	UPDATE trans SET acct = txfracct, accttype = txfraccttype, register = txfrregister, folio = txfrfolio,
		txfrreceipt = 0, txfracct = 0, txfraccttype = 0, txfrregister = 0, txfrfolio = ''
	WHERE txfrreceipt = @mp_txfrreceipt
	UPDATE receipt SET status = 1, comment = @mp_AuReason WHERE receiptno = @mp_txfrreceipt
	SET @mp_success = 1
END
GO
-- ModifyTransClerkDA:void
CREATE PROCEDURE hy2005_cashier_p_ModifyTransClerk
	@mp_clerk varchar(5), @mp_userid varchar(20), @mp_newClerk varchar(5), @mp_seriallist varchar(8000)
AS
BEGIN
	UPDATE trans SET clerk = @mp_newClerk WHERE clerk = @mp_clerk AND ',' + @mp_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%'
END
GO
-- ModifyHandReferForReceiptDA:void
CREATE PROCEDURE hy2005_cashier_p_ModifyHandReferForReceipt
	@mp_invoice int, @mp_handrefer varchar(15)
AS
BEGIN
	UPDATE receipt SET handrefer = @mp_handrefer WHERE receiptno = @mp_invoice
END
GO
-- GetScribeOrCancleDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_gettrans_scribeorcancle
	@mp_clerk varchar(4)
AS
BEGIN
	SELECT serial, acct, accttype, register, room, transcode, amount, status, auperson, aureason, transdate
	FROM trans WHERE clerk = @mp_clerk AND status IN (2, 3) ORDER BY serial
END
GO
-- GetCancleReceiptDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_getcancelreceipt
	@mp_clerk varchar(4)
AS
BEGIN
	SELECT receiptno, acct, register, room, kind, amount, completedate, comment FROM receipt
	WHERE clerk = @mp_clerk AND status = 1 ORDER BY receiptno
END
GO
-- GetTransReferIsNullDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_gettrans_referisnull
	@mp_clerk varchar(4)
AS
BEGIN
	SELECT serial, acct, register, room, transcode, amount, transdate FROM trans
	WHERE clerk = @mp_clerk AND isnull(refer, '') = '' ORDER BY serial
END
GO
-- GetTxToArReceiptByManDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_gettxtoarreceipt_byman
	@mp_clerk varchar(4)
AS
BEGIN
	SELECT receiptno, acct, register, room, amount, txtoacct, completedate FROM receipt
	WHERE clerk = @mp_clerk AND kind = 'A' AND status = 0 ORDER BY receiptno
END
GO
-- GetCancelationReasonDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_GetCancelationReason
	@mp_type tinyint
AS
BEGIN
	SELECT reason FROM cancelreason WHERE @mp_type IS NULL OR type = @mp_type
END
GO
-- GetAuthorListDA:DataSet
CREATE PROCEDURE hy2005_ar_p_getauthoclerklist
	@mp_type tinyint
AS
BEGIN
	SELECT clerk, name FROM clerk WHERE authtype = @mp_type ORDER BY clerk
END
GO
-- IfCorectPassWordDA:string
CREATE PROCEDURE hy2005_cashier_p_IfCorectPassWord
	@mp_clerk varchar(4), @mp_pass varchar(200)
AS
BEGIN
	SELECT count(*) FROM clerk WHERE clerk = @mp_clerk AND password = @mp_pass
END
GO
-- GetCommentByReceiptNoDA:string
CREATE PROCEDURE hy2005_cashier_p_GetCommentByReceiptNo
	@mp_receipt int
AS
BEGIN
	SELECT comment FROM receipt WHERE receiptno = @mp_receipt
END
GO
-- UpdateCommentByReceiptNoDA:void
CREATE PROCEDURE hy2005_cashier_p_UpdateCommentByReceiptNo
	@mp_receipt int, @mp_comment nvarchar(100)
AS
BEGIN
	UPDATE receipt SET comment = @mp_comment WHERE receiptno = @mp_receipt
END
GO
-- GetClerkDetailDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_shenji_gettrans_detail
	@mp_accttype tinyint, @mp_settled varchar(10), @mp_trancodelist varchar(3000),
	@mp_startdate varchar(20), @mp_enddate varchar(20), @mp_clerk varchar(200), @mp_ismemo tinyint
AS
BEGIN
	-- Audit list of the items of account types up to @mp_accttype. @mp_settled holds one flag
	-- per item status (status n is listed when character n + 1 is '1'); codes and clerks are
	-- comma lists ('' = all); the dates bound the posting time; @mp_ismemo = 1 lists only items
	-- that carry a comment.
	SELECT t.serial, t.acct, t.accttype, t.register, t.room, t.folio, t.transcode, c.descp, t.amount, t.refer,
		t.comment, t.clerk, t.transdate, t.status, t.receiptno
	FROM trans t JOIN trncfg c ON c.transcode = t.transcode
	WHERE t.accttype <= @mp_accttype AND substring(@mp_settled, cast(t.status AS int) + 1, 1) = '1'
		AND (@mp_trancodelist = '' OR ',' + @mp_trancodelist + ',' LIKE '%,' + cast(t.transcode AS varchar(12)) + ',%')
		AND (@mp_startdate = '' OR left(convert(varchar(19), t.transdate, 120), len(@mp_startdate)) >= @mp_startdate)
		AND (@mp_enddate = '' OR left(convert(varchar(19), t.transdate, 120), len(@mp_enddate)) <= @mp_enddate)
		AND (@mp_clerk = '' OR ',' + @mp_clerk + ',' LIKE '%,' + t.clerk + ',%')
		AND (@mp_ismemo = 0 OR t.comment <> '')
	ORDER BY t.serial
END
GO
-- GetClerkDetailDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_shenji_gettrans_transcode
	@mp_accttype tinyint, @mp_settled varchar(10), @mp_trancodelist varchar(3000),
	@mp_startdate varchar(20), @mp_enddate varchar(20), @mp_clerk varchar(200), @mp_ismemo tinyint
AS
BEGIN
	-- The same audit as shenji_gettrans_detail, summed by transaction code.
	SELECT t.transcode, c.descp, count(*) AS items, sum(t.amount) AS amount
	FROM trans t JOIN trncfg c ON c.transcode = t.transcode
	WHERE t.accttype <= @mp_accttype AND substring(@mp_settled, cast(t.status AS int) + 1, 1) = '1'
		AND (@mp_trancodelist = '' OR ',' + @mp_trancodelist + ',' LIKE '%,' + cast(t.transcode AS varchar(12)) + ',%')
		AND (@mp_startdate = '' OR left(convert(varchar(19), t.transdate, 120), len(@mp_startdate)) >= @mp_startdate)
		AND (@mp_enddate = '' OR left(convert(varchar(19), t.transdate, 120), len(@mp_enddate)) <= @mp_enddate)
		AND (@mp_clerk = '' OR ',' + @mp_clerk + ',' LIKE '%,' + t.clerk + ',%')
		AND (@mp_ismemo = 0 OR t.comment <> '')
	GROUP BY t.transcode, c.descp ORDER BY t.transcode
END
GO

-- ==== Folios, post-control (QianDan) & templates ====
-- GetFolioItemListDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_GetFolioItem
AS
BEGIN
	SELECT code, descp FROM folioitem ORDER BY code
END
GO
-- GetFolioItemListByAcctDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_GetFolioItemByAcct
	@mp_Acct int, @mp_Register int, @mp_AcctType varchar(1), @mp_IsSelected varchar(1)
AS
BEGIN
	-- The folio items, flagged 1 where the account has that folio; @mp_IsSelected = '1' lists only those.
	SELECT i.code, i.descp, CASE WHEN f.code IS NULL THEN 0 ELSE 1 END AS selected
	FROM folioitem i LEFT JOIN folio f ON f.acct = @mp_Acct AND f.code = i.code
	WHERE @mp_IsSelected <> '1' OR f.code IS NOT NULL ORDER BY i.code
END
GO
-- GetFolioItemForGstDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_GetFolioItemForGst
	@mp_Acct int, @mp_Register int, @mp_AcctType varchar(1), @mp_Folio varchar(1)
AS
BEGIN
	-- Two result sets: the account's folios (@mp_Folio, or all for '') with their open balance,
	-- and the open items in them.
	SELECT f.code, f.descp, f.txtoregister, f.txtogrpacct, f.txtocompanyacct, f.txtoaracct, f.txtomemcardno,
		f.txtofolio, f.txtype, f.totalcomm,
		(SELECT isnull(sum(t.amount), 0) FROM trans t WHERE t.acct = f.acct AND t.folio = f.code AND t.status = 0) AS balance
	FROM folio f WHERE f.acct = @mp_Acct AND (@mp_Folio = '' OR f.code = @mp_Folio) ORDER BY f.code
	SELECT t.serial, t.folio, t.transcode, c.descp, t.amount, t.refer, t.comment, t.clerk, t.transdate, t.bdate,
		t.txfracct, t.yktcardno
	FROM trans t JOIN trncfg c ON c.transcode = t.transcode
	WHERE t.acct = @mp_Acct AND t.status = 0 AND (@mp_Folio = '' OR t.folio = @mp_Folio) ORDER BY t.serial
END
GO
-- GetGstFolioPostCtrlDA:string
CREATE PROCEDURE hy2005_cashier_p_GetFolioPostCtrlForGst
	@mp_Acct int, @mp_Register int, @mp_AcctType varchar(1)
AS
BEGIN
	SELECT postctrl FROM account WHERE acct = @mp_Acct
END
GO
-- IfExistFolioCodeByCodeDA:int
CREATE PROCEDURE hy2005_Cashier_P_IfExistFolioCodeByCode
	@mp_Acct int, @mp_Code varchar(1)
AS
BEGIN
	SELECT count(*) FROM folio WHERE acct = @mp_Acct AND code = @mp_Code
END
GO
-- InsertOrUpdateFolioDA:int
CREATE PROCEDURE hy2005_cashier_p_folio_insert
	@mp_acct int, @mp_accttype tinyint, @mp_code varchar(1), @mp_descp varchar(60),
	@mp_TxToRegister int, @mp_TxToGrpacct int, @mp_TxToCompanyacct int, @mp_TxToAracct int,
	@mp_TxToMemCardNo varchar(10), @mp_TxToFolio varchar(1), @mp_TxType tinyint,
	@mp_TotalComm varchar(30), @mp_clerk varchar(5), @mp_module nvarchar(60), @mp_register int,
	@mp_success tinyint OUTPUT
AS
BEGIN
	-- Opens folio @mp_code on the account; refused (0) when it is there already.
	SET @mp_success = 0
	IF EXISTS (SELECT * FROM folio WHERE acct = @mp_acct AND code = @mp_code) RETURN
	INSERT INTO folio (acct, accttype, code, descp, register, txtoregister, txtogrpacct, txtocompanyacct, txtoaracct,
		txtomemcardno, txtofolio, txtype, totalcomm, clerk, module)
	VALUES (@mp_acct, @mp_accttype, @mp_code, @mp_descp, @mp_register, @mp_TxToRegister, @mp_TxToGrpacct,
		@mp_TxToCompanyacct, @mp_TxToAracct, @mp_TxToMemCardNo, @mp_TxToFolio, @mp_TxType, @mp_TotalComm, @mp_clerk, @mp_module)
	SET @mp_success = 1
END
GO
-- InsertOrUpdateFolioDA:int
CREATE PROCEDURE hy2005_cashier_p_folio_update
	@mp_acct int, @mp_accttype tinyint, @mp_code varchar(1), @mp_descp varchar(60),
	@mp_TxToRegister int, @mp_TxToGrpacct int, @mp_TxToCompanyacct int, @mp_TxToAracct int,
	@mp_TxToMemCardNo varchar(10), @mp_TxToFolio varchar(1), @mp_TxType tinyint,
	@mp_TotalComm varchar(30), @mp_clerk varchar(5), @mp_module nvarchar(60), @mp_register int,
	@mp_success tinyint OUTPUT
AS
BEGIN
	UPDATE folio SET descp = @mp_descp, register = @mp_register, txtoregister = @mp_TxToRegister,
		txtogrpacct = @mp_TxToGrpacct, txtocompanyacct = @mp_TxToCompanyacct, txtoaracct = @mp_TxToAracct,
		txtomemcardno = @mp_TxToMemCardNo, txtofolio = @mp_TxToFolio, txtype = @mp_TxType, totalcomm = @mp_TotalComm,
		clerk = @mp_clerk, module = @mp_module
	WHERE acct = @mp_acct AND code = @mp_code
	SET @mp_success = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END
END
GO
-- DeleteGstFolioDA:int
CREATE PROCEDURE hy2005_cashier_p_folio_delete
	@mp_acct int, @mp_accttype tinyint, @mp_code varchar(1), @mp_clerk varchar(5),
	@mp_module nvarchar(60), @mp_success tinyint OUTPUT
AS
BEGIN
	-- Closes a folio; refused (0) while it holds open items.
	SET @mp_success = 0
	IF EXISTS (SELECT * FROM trans WHERE acct = @mp_acct AND folio = @mp_code AND status = 0) RETURN
	DELETE FROM folio WHERE acct = @mp_acct AND code = @mp_code
	SET @mp_success = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END
END
GO
-- GetFolioCodeByAcctNoneSelfDA:DataSet
CREATE PROCEDURE hy2005_Cashier_P_GetFolioCodeByAcctNoneSelf
	@strAcct int, @strType varchar(3), @strFolio varchar(3)
AS
BEGIN
	SELECT code, descp FROM folio WHERE acct = @strAcct AND code <> @strFolio ORDER BY code
END
GO
-- SavePostCtrlForQiandanDA:int
CREATE PROCEDURE hy2005_cashier_p_postctrl_save
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_postctrl varchar(300),
	@mp_clerk varchar(5), @mp_module nvarchar(60), @mp_success tinyint OUTPUT
AS
BEGIN
	UPDATE account SET postctrl = @mp_postctrl WHERE acct = @mp_acct
	SET @mp_success = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END
END
GO
-- QianDanSavePostCtrlDetailDA:int
CREATE PROCEDURE hy2005_cashier_p_postctrl_detail_save
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_transcodelist varchar(2000),
	@mp_totalcomm varchar(30), @mp_clerk varchar(5), @mp_module varchar(60), @mp_success tinyint OUTPUT
AS
BEGIN
	INSERT INTO postctrl_detail (acct, accttype, register, transcodelist, totalcomm, clerk, module)
	VALUES (@mp_acct, @mp_accttype, @mp_register, @mp_transcodelist, @mp_totalcomm, @mp_clerk, @mp_module)
	SET @mp_success = 1
END
GO
-- QianDanDeletePostCtrlDetailDA:int
CREATE PROCEDURE hy2005_cashier_p_postctrl_detail_delete
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_clerk varchar(5), @mp_module varchar(60),
	@mp_success tinyint OUTPUT
AS
BEGIN
	DELETE FROM postctrl_detail WHERE acct = @mp_acct AND register = @mp_register
	SET @mp_success = 1
END
GO
-- GetQianDanDetailQuerryDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_postctrl_getComm
	@mp_acct int, @mp_accttype tinyint, @mp_register int
AS
BEGIN
	SELECT ctrlserial, transcodelist, totalcomm, clerk FROM postctrl_detail
	WHERE acct = @mp_acct AND register = @mp_register ORDER BY ctrlserial
END
GO
-- GetQianDanDetailListDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_postctrl_getshare
	@mp_ctrlSerial int
AS
BEGIN
	-- The transaction codes that one control detail covers.
	SELECT c.transcode, c.descp FROM postctrl_detail d
		JOIN trncfg c ON ',' + d.transcodelist + ',' LIKE '%,' + cast(c.transcode AS varchar(12)) + ',%'
	WHERE d.ctrlserial = @mp_ctrlSerial ORDER BY c.transcode
END
GO
-- GetPostCtrlTemplateDA:DataSet
CREATE PROCEDURE hy2005_Cashier_P_GetPostCtrlTemplate
AS
BEGIN
	SELECT code, type, descp, postctrl FROM posttemplate ORDER BY code, type
END
GO
-- GetPostCtrlTemplateNewDA:DataSet
CREATE PROCEDURE hy2005_Cashier_P_GetPostCtrlTemplateNew
	@mp_type tinyint
AS
BEGIN
	-- Table 0: the template codes of type @mp_type (0 = all types); table 1: the types.
	SELECT code, type, descp FROM posttemplate WHERE @mp_type = 0 OR type = @mp_type ORDER BY code
	SELECT DISTINCT type FROM posttemplate ORDER BY type
END
GO
-- GetPostTemplateDetailFolioListByCodeDA:DataSet
CREATE PROCEDURE hy2005_Cashier_P_GetPostTemplateDetailFolioListByCode
	@mp_Code varchar(3)
AS
BEGIN
	SELECT folio, transcodelist FROM posttemplate_detail WHERE code = @mp_Code ORDER BY folio
END
GO
-- GetPostTemplateDetailFolioListByCodeNewDA:DataSet
CREATE PROCEDURE hy2005_Cashier_P_GetPostTemplateDetailFolioListByCodeNew
	@mp_Code varchar(3), @mp_type tinyint
AS
BEGIN
	SELECT folio, transcodelist FROM posttemplate_detail WHERE code = @mp_Code AND type = @mp_type ORDER BY folio
END
GO
-- GetPostCtrlArrayForTempleteDA:string
CREATE PROCEDURE hy2005_cashier_p_GetPostCtrlTemplateByCode
	@mp_code varchar(3)
AS
BEGIN
	SELECT postctrl FROM posttemplate WHERE code = @mp_code
END
GO
-- GetPostCtrlArrayForTempleteNewDA:string
CREATE PROCEDURE hy2005_cashier_p_GetPostCtrlTemplateByCodeNew
	@mp_code varchar(3), @mp_type tinyint
AS
BEGIN
	SELECT postctrl FROM posttemplate WHERE code = @mp_code AND type = @mp_type
END
GO
-- GetFolioCodeByTempletAndAcctDA:DataSet
CREATE PROCEDURE hy2005_Cashier_P_GetFolioCodeByTempletAndAcct
	@mp_Acct int, @mp_AcctType int, @mp_Register int, @mp_TplCode varchar(3), @mp_TplType int
AS
BEGIN
	-- The account's folios that the template (code and type) has a detail for.
	SELECT f.code, f.descp FROM folio f
	WHERE f.acct = @mp_Acct AND EXISTS (SELECT * FROM posttemplate_detail d
		WHERE d.code = @mp_TplCode AND d.type = @mp_TplType AND d.folio = f.code)
	ORDER BY f.code
END
GO

-- ==== Group accounts ====
-- GrpQianDanSaveFolioDA:string, GrpQianDanSaveFolioNewDA:string
CREATE PROCEDURE hy2005_cashier_p_folio_batchsave
	@mp_acctlist varchar(4000), @mp_accttype tinyint, @mp_code varchar(1), @mp_descp varchar(60),
	@mp_TxToRegister int, @mp_TxToGrpacct int, @mp_TxToCompanyacct int, @mp_TxToAracct int,
	@mp_TxToMemCardNo varchar(10), @mp_TxToFolio varchar(1), @mp_TxType tinyint,
	@mp_TotalComm varchar(30), @mp_clerk varchar(5), @mp_module nvarchar(60),
	@mp_success tinyint OUTPUT, @mp_registerlist varchar(4000), @mp_GrpAcct int = 0
AS
BEGIN
	-- Saves folio @mp_code on every account of the list (the registers in step); with
	-- @mp_GrpAcct only on the accounts of that group.
	EXEC cashier_split_list 'acct', @mp_acctlist
	EXEC cashier_split_list 'register', @mp_registerlist
	DELETE FROM list_buf WHERE lkey = 'acct' AND (item = '' OR (@mp_GrpAcct <> 0
		AND NOT EXISTS (SELECT * FROM account WHERE acct = cast(item AS int) AND grpacct = @mp_GrpAcct)))
	DELETE FROM folio WHERE code = @mp_code AND acct IN (SELECT cast(item AS int) FROM list_buf WHERE lkey = 'acct')
	INSERT INTO folio (acct, accttype, code, descp, register, txtoregister, txtogrpacct, txtocompanyacct, txtoaracct,
		txtomemcardno, txtofolio, txtype, totalcomm, clerk, module)
	SELECT cast(a.item AS int), @mp_accttype, @mp_code, @mp_descp, isnull(cast(r.item AS int), 0), @mp_TxToRegister,
		@mp_TxToGrpacct, @mp_TxToCompanyacct, @mp_TxToAracct, @mp_TxToMemCardNo, @mp_TxToFolio, @mp_TxType,
		@mp_TotalComm, @mp_clerk, @mp_module
	FROM list_buf a LEFT JOIN list_buf r ON r.lkey = 'register' AND r.pos = a.pos
	WHERE a.lkey = 'acct'
	SET @mp_success = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END
END
GO
-- GrpQianDanSavePostCtrlDA:string
CREATE PROCEDURE hy2005_cashier_p_postctrl_batchsave
	@mp_acctlist varchar(4000), @mp_registerlist varchar(4000), @mp_accttype tinyint,
	@mp_postctrl varchar(301), @mp_clerk varchar(5), @mp_module nvarchar(60), @mp_success tinyint OUTPUT
AS
BEGIN
	UPDATE account SET postctrl = @mp_postctrl WHERE ',' + @mp_acctlist + ',' LIKE '%,' + cast(acct AS varchar(12)) + ',%'
	SET @mp_success = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END
END
GO
-- GetGstListByGrpAcctDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_GetGstListByGrpAcct
	@mp_grpacct int
AS
BEGIN
	SELECT a.acct, r.register, r.room, r.name, r.dptdate FROM account a JOIN register r ON r.acct = a.acct
	WHERE a.grpacct = @mp_grpacct AND r.status = 'I' ORDER BY a.acct
END
GO
-- GrpAcctCloseAccountDA:string
CREATE PROCEDURE hy2005_cashier_p_grp_leave
	@mp_acct int, @mp_clerk varchar(4), @mp_success tinyint OUTPUT
AS
BEGIN
	-- Checks a group account out; refused (0) while members are in house or it has open items.
	SET @mp_success = 0
	IF EXISTS (SELECT * FROM account a JOIN register r ON r.acct = a.acct WHERE a.grpacct = @mp_acct AND r.status = 'I') RETURN
	IF EXISTS (SELECT * FROM trans WHERE acct = @mp_acct AND status = 0) RETURN
	UPDATE account SET status = 'O', dptdate = getdate() WHERE acct = @mp_acct AND accttype = 2
	SET @mp_success = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END
END
GO
-- GetGstPayMethodOnGrpByGrpAcctDA:string
CREATE PROCEDURE hy2005_cashier_p_GetGstPayMethodOnGrpByGrpAcct
	@mp_acct int
AS
BEGIN
	SELECT paymethod FROM account WHERE acct = @mp_acct
END
GO
-- GetTopGstFromGrpByGrpAcctDA:string[]
CREATE PROCEDURE hy2005_cashier_p_GetTopOneGstInforFromGrp
	@mp_GrpAcct int = 0, @mp_GstAcct int OUTPUT, @mp_Register int OUTPUT,
	@mp_PostCtrl varchar(299) OUTPUT
AS
BEGIN
	-- The group's first member account, its register and its posting control.
	SELECT @mp_GstAcct = min(acct) FROM account WHERE grpacct = @mp_GrpAcct
	SELECT @mp_Register = min(register) FROM register WHERE acct = @mp_GstAcct
	SELECT @mp_PostCtrl = postctrl FROM account WHERE acct = @mp_GstAcct
END
GO
-- GetCurGuestNumberInGrpDA:int
CREATE PROCEDURE hy2005_cashier_p_IfExistGuestInGrp
	@mp_acct int
AS
BEGIN
	-- In-house members of the account's group other than the account itself (for a group
	-- account: all its members in house).
	SELECT count(*) FROM account a JOIN register r ON r.acct = a.acct
	WHERE r.status = 'I' AND a.acct <> @mp_acct AND a.grpacct <> 0
		AND a.grpacct = (SELECT CASE WHEN accttype = 2 THEN acct ELSE grpacct END FROM account WHERE acct = @mp_acct)
END
GO
-- GetGrpProfileListDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_GetGrpProfileListByAcctType
	@mp_status varchar(10), @mp_name nvarchar(60), @mp_arrdate1 varchar(10), @mp_arrdate2 varchar(10),
	@mp_dptdate1 varchar(10), @mp_dptdate2 varchar(10), @mp_companyname varchar(60), @mp_pageNumber int,
	@mp_pageRows int, @mp_cronum varchar(15), @mp_gstAcct int
AS
BEGIN
	-- Group accounts by the filters ('' or 0 = any; @mp_gstAcct: the group of that member), one
	-- page of @mp_pageRows rows (all rows when it is 0).
	DECLARE @base int
	DELETE FROM page_buf
	INSERT INTO page_buf (id) SELECT a.acct FROM account a
	WHERE a.accttype = 2 AND (@mp_status = '' OR a.status = @mp_status) AND (@mp_name = '' OR a.name LIKE '%' + @mp_name + '%')
		AND (@mp_arrdate1 = '' OR convert(char(10), a.arrdate, 120) >= @mp_arrdate1)
		AND (@mp_arrdate2 = '' OR convert(char(10), a.arrdate, 120) <= @mp_arrdate2)
		AND (@mp_dptdate1 = '' OR convert(char(10), a.dptdate, 120) >= @mp_dptdate1)
		AND (@mp_dptdate2 = '' OR convert(char(10), a.dptdate, 120) <= @mp_dptdate2)
		AND (@mp_companyname = '' OR a.company LIKE '%' + @mp_companyname + '%')
		AND (@mp_cronum = '' OR a.cronum = @mp_cronum)
		AND (@mp_gstAcct = 0 OR EXISTS (SELECT * FROM account m WHERE m.acct = @mp_gstAcct AND m.grpacct = a.acct))
	ORDER BY a.acct
	SELECT @base = min(pos) FROM page_buf
	SELECT a.acct, a.accttype, a.name, a.status, a.company, a.cronum, a.arrdate, a.dptdate, a.paymethod
	FROM account a JOIN page_buf p ON p.id = a.acct
	WHERE @mp_pageRows <= 0 OR p.pos - @base BETWEEN (@mp_pageNumber - 1) * @mp_pageRows AND @mp_pageNumber * @mp_pageRows - 1
	ORDER BY p.pos
END
GO
-- GetGstIsInGrpDA:string
CREATE PROCEDURE hy2005_cashier_p_IsGstInGrp
	@mp_register int
AS
BEGIN
	SELECT CASE WHEN a.grpacct <> 0 THEN '1' ELSE '0' END FROM register r JOIN account a ON a.acct = r.acct
	WHERE r.register = @mp_register
END
GO
-- GetLianFangOrGrpListDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_GetLianFangOrGrpList
	@mp_acct int, @mp_accttype int, @mp_register int
AS
BEGIN
	-- The accounts billed together with this one: its group's members and the group account,
	-- or, outside any group, the guests in the same room.
	DECLARE @grp int, @room varchar(10)
	SELECT @grp = grpacct FROM account WHERE acct = @mp_acct
	IF @mp_accttype = 2 SET @grp = @mp_acct
	SELECT @room = room FROM register WHERE register = @mp_register
	SELECT a.acct, a.accttype, a.name, r.register, r.room FROM account a LEFT JOIN register r ON r.acct = a.acct AND r.status = 'I'
	WHERE (isnull(@grp, 0) <> 0 AND (a.grpacct = @grp OR a.acct = @grp)) OR (isnull(@grp, 0) = 0 AND r.room = @room)
	ORDER BY a.acct
END
GO
-- GetMoreGstProfileForHeZhangDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_GetMoreGstProfileListForHeZhang
	@mp_room varchar(100), @mp_name nvarchar(60), @mp_arrdate1 varchar(10), @mp_arrdate2 varchar(10),
	@mp_dptdate1 varchar(10), @mp_dptdate2 varchar(10), @mp_grpname nvarchar(60),
	@mp_companyname varchar(60), @mp_cronum varchar(15), @mp_gstAcct int, @mp_mainRegister int
AS
BEGIN
	-- Guests in house that can be merged into the account of @mp_mainRegister (which itself is left out).
	SELECT a.acct, a.accttype, r.register, r.room, r.name, r.arrdate, r.dptdate, g.name AS grpname, a.company
	FROM register r JOIN account a ON a.acct = r.acct LEFT JOIN account g ON g.acct = a.grpacct
	WHERE r.status = 'I' AND r.register <> @mp_mainRegister
		AND (@mp_room = '' OR ',' + @mp_room + ',' LIKE '%,' + r.room + ',%') AND (@mp_name = '' OR r.name LIKE '%' + @mp_name + '%')
		AND (@mp_arrdate1 = '' OR convert(char(10), r.arrdate, 120) >= @mp_arrdate1)
		AND (@mp_arrdate2 = '' OR convert(char(10), r.arrdate, 120) <= @mp_arrdate2)
		AND (@mp_dptdate1 = '' OR convert(char(10), r.dptdate, 120) >= @mp_dptdate1)
		AND (@mp_dptdate2 = '' OR convert(char(10), r.dptdate, 120) <= @mp_dptdate2)
		AND (@mp_grpname = '' OR g.name LIKE '%' + @mp_grpname + '%')
		AND (@mp_companyname = '' OR a.company LIKE '%' + @mp_companyname + '%')
		AND (@mp_cronum = '' OR a.cronum = @mp_cronum) AND (@mp_gstAcct = 0 OR a.acct = @mp_gstAcct)
	ORDER BY r.register
END
GO

-- ==== Guest / room / unit-bill info ====
-- GetGstProfileListDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_GetGstProfileListByAcctType
	@mp_status varchar(10), @mp_room varchar(100), @mp_name nvarchar(60), @mp_arrdate1 varchar(10),
	@mp_arrdate2 varchar(10), @mp_dptdate1 varchar(10), @mp_dptdate2 varchar(10),
	@mp_companyname varchar(60), @mp_pageNumber int, @mp_pageRows int, @mp_cronum varchar(15),
	@mp_gstAcct int
AS
BEGIN
	-- Guest stays by the filters ('' or 0 = any; the room filter is a comma list), one page of
	-- @mp_pageRows rows (all rows when it is 0).
	DECLARE @base int
	DELETE FROM page_buf
	INSERT INTO page_buf (id) SELECT r.register FROM register r JOIN account a ON a.acct = r.acct
	WHERE (@mp_status = '' OR r.status = @mp_status) AND (@mp_room = '' OR ',' + @mp_room + ',' LIKE '%,' + r.room + ',%')
		AND (@mp_name = '' OR r.name LIKE '%' + @mp_name + '%')
		AND (@mp_arrdate1 = '' OR convert(char(10), r.arrdate, 120) >= @mp_arrdate1)
		AND (@mp_arrdate2 = '' OR convert(char(10), r.arrdate, 120) <= @mp_arrdate2)
		AND (@mp_dptdate1 = '' OR convert(char(10), r.dptdate, 120) >= @mp_dptdate1)
		AND (@mp_dptdate2 = '' OR convert(char(10), r.dptdate, 120) <= @mp_dptdate2)
		AND (@mp_companyname = '' OR a.company LIKE '%' + @mp_companyname + '%')
		AND (@mp_cronum = '' OR a.cronum = @mp_cronum) AND (@mp_gstAcct = 0 OR a.acct = @mp_gstAcct)
	ORDER BY r.register
	SELECT @base = min(pos) FROM page_buf
	SELECT a.acct, a.accttype, r.register, r.room, r.name, r.status, r.arrdate, r.dptdate, r.rmfee, a.company, a.grpacct
	FROM register r JOIN account a ON a.acct = r.acct JOIN page_buf p ON p.id = r.register
	WHERE @mp_pageRows <= 0 OR p.pos - @base BETWEEN (@mp_pageNumber - 1) * @mp_pageRows AND @mp_pageNumber * @mp_pageRows - 1
	ORDER BY p.pos
END
GO
-- GetUnitGstListDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_GetUnitGstList
	@mp_room varchar(6), @mp_register int
AS
BEGIN
	-- The other guests in house in the room.
	SELECT register, acct, room, name, rmfee, share, arrdate, dptdate FROM register
	WHERE room = @mp_room AND status = 'I' AND register <> @mp_register ORDER BY register
END
GO
-- GetUnitGstListInRoomDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_GetUnitGstListInRoom
	@mp_room varchar(6), @mp_register int
AS
BEGIN
	SELECT register, acct, room, name, rmfee, share, arrdate, dptdate FROM register
	WHERE room = @mp_room AND (status = 'I' OR register = @mp_register) ORDER BY register
END
GO
-- GetUnitGstNumberDA:int
CREATE PROCEDURE hy2005_cashier_p_GetUnitGstNum
	@mp_room varchar(6), @mp_register int
AS
BEGIN
	SELECT count(*) FROM register WHERE room = @mp_room AND status = 'I'
END
GO
-- GetUnitGstSharDA:string
CREATE PROCEDURE hy2005_cashier_p_GetUnitGstShare
	@mp_room varchar(6)
AS
BEGIN
	SELECT isnull(max(share), 0) FROM register WHERE room = @mp_room AND status = 'I'
END
GO
-- ModifyUnitRoomPriceDA:string
CREATE PROCEDURE hy2005_rsvbill_p_update_sharerate
	@mp_userid varchar(20), @mp_Module varchar(10), @mp_Clerk varchar(4), @mp_share int,
	@mp_error varchar(60) OUTPUT
AS
BEGIN
	-- Sets the rate share flag on the stays this user picked (rsv_share_temp) and clears the pick;
	-- @mp_error says why nothing was done, '' when done.
	IF NOT EXISTS (SELECT * FROM rsv_share_temp WHERE userid = @mp_userid)
	BEGIN
		SET @mp_error = 'no stay picked'
		RETURN
	END
	UPDATE register SET share = @mp_share WHERE register IN (SELECT register FROM rsv_share_temp WHERE userid = @mp_userid)
	DELETE FROM rsv_share_temp WHERE userid = @mp_userid
	SET @mp_error = ''
END
GO
-- GetUnitGstByRoomNoDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_GetUnitGstByRoomNo
	@mp_room varchar(6)
AS
BEGIN
	SELECT register, acct, room, name, rmfee, share, arrdate, dptdate FROM register
	WHERE room = @mp_room AND status = 'I' ORDER BY register
END
GO
-- GetUnitGstShareCountByRoomDA:int
CREATE PROCEDURE hy2005_cashier_p_GetUnitGstShareCountByRoom
	@mp_room varchar(6)
AS
BEGIN
	SELECT count(*) FROM register WHERE room = @mp_room AND status = 'I' AND share = 1
END
GO
-- GetUnitBillBySerialDA:DataSet
CREATE PROCEDURE hy2005_Cashier_P_GetUnitBillBySerial
	@mp_register varchar(8000)
AS
BEGIN
	-- The transaction codes (services) used on the stays of the register list.
	SELECT DISTINCT t.transcode, c.descp FROM trans t JOIN trncfg c ON c.transcode = t.transcode
	WHERE ',' + @mp_register + ',' LIKE '%,' + cast(t.register AS varchar(12)) + ',%' AND t.status <> 2 ORDER BY t.transcode
END
GO
-- InvoiceUnintDA:DataSet
CREATE PROCEDURE hy2005_Cashier_P_GetUnitBill
	@m_nType int, @m_nAcct int, @m_nRegister int, @m_strRoom varchar(6)
AS
BEGIN
	-- Bill print of the account (register 0 = all its stays): @m_nType 0 lists the open items,
	-- any other type also the settled ones.
	SELECT t.serial, t.register, t.room, t.folio, t.transcode, c.descp, t.amount, t.refer, t.comment, t.bdate,
		t.status, t.receiptno
	FROM trans t JOIN trncfg c ON c.transcode = t.transcode
	WHERE t.acct = @m_nAcct AND (@m_nRegister = 0 OR t.register = @m_nRegister)
		AND (t.status = 0 OR (@m_nType <> 0 AND t.status = 1))
	ORDER BY t.serial
END
GO
-- UnitInvoiceItemListDA:DataSet
CREATE PROCEDURE hy2005_Cashier_P_GetUnitInvoiceList
	@m_strTransCode varchar(2000), @m_strRegisterList varchar(2000), @m_strBDate varchar(10),
	@m_strEDate varchar(10)
AS
BEGIN
	-- Sums by stay and code over the hotel dates @m_strBDate..@m_strEDate ('' = open end).
	SELECT t.register, t.transcode, c.descp, sum(t.amount) AS amount FROM trans t JOIN trncfg c ON c.transcode = t.transcode
	WHERE (@m_strTransCode = '' OR ',' + @m_strTransCode + ',' LIKE '%,' + cast(t.transcode AS varchar(12)) + ',%') AND ',' + @m_strRegisterList + ',' LIKE '%,' + cast(t.register AS varchar(12)) + ',%'
		AND (@m_strBDate = '' OR t.bdate >= @m_strBDate) AND (@m_strEDate = '' OR t.bdate <= @m_strEDate)
		AND t.status IN (0, 1)
	GROUP BY t.register, t.transcode, c.descp ORDER BY t.register, t.transcode
END
GO
-- IfExistOtherOneInRoomDA:int
CREATE PROCEDURE hy2005_cashier_p_IfExistOtherOneInRoom
	@mp_room varchar(6)
AS
BEGIN
	SELECT count(*) FROM register WHERE room = @mp_room AND status = 'I'
END
GO
-- GetGstNameByAcctDA:string
CREATE PROCEDURE hy2005_cashier_p_GetGstNameByAcct
	@mp_Acct int, @mp_AcctType varchar(3)
AS
BEGIN
	SELECT name FROM account WHERE acct = @mp_Acct
END
GO
-- GetGstMessageDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_gstmsg
	@mp_register int
AS
BEGIN
	SELECT item, msg FROM gstmsg WHERE register = @mp_register
END
GO
-- GetGstBorrowDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_gstborrow
	@mp_register int
AS
BEGIN
	SELECT item, qty FROM gstborrow WHERE register = @mp_register
END
GO
-- IfExistGstMessageDA:int
CREATE PROCEDURE Hy2005_cashier_p_IfExistGstMsg
	@mp_register int
AS
BEGIN
	SELECT count(*) FROM gstmsg WHERE register = @mp_register
END
GO
-- IfExistGstBorrowDA:int
CREATE PROCEDURE Hy2005_cashier_p_IfExistGstBorrow
	@mp_register int
AS
BEGIN
	SELECT count(*) FROM gstborrow WHERE register = @mp_register
END
GO
-- GetRoomTypeForReservationByRegisterDA:string
CREATE PROCEDURE hy2005_cashier_p_GetRoomTypeByRegister
	@mp_room varchar(6), @mp_register int
AS
BEGIN
	SELECT rmtype FROM room WHERE room = isnull((SELECT room FROM register WHERE register = @mp_register), @mp_room)
END
GO
-- GetGstPackagesFromReservationDA:string
CREATE PROCEDURE hy2005_cashier_p_GetGstPackageFromReservation
	@mp_Register int
AS
BEGIN
	SELECT packages FROM register WHERE register = @mp_Register
END
GO
-- ModifyGstDptDateDA:void
CREATE PROCEDURE hy2005_cashier_p_updateGstDptDate
	@mp_acct int, @mp_accttype int, @mp_register int
AS
BEGIN
	-- The stay departs on the current hotel date; the planned date is kept for the restore.
	UPDATE register SET olddptdate = dptdate,
		dptdate = convert(datetime, (SELECT value FROM systeminfo WHERE code = 'HotelDate'))
	WHERE register = @mp_register AND acct = @mp_acct
END
GO
-- ModifyGstDptDateRestoreDA:void
CREATE PROCEDURE hy2005_cashier_p_updateGstDptDate_restore
	@mp_acct int, @mp_accttype int, @mp_register int, @mp_dptdate varchar(10)
AS
BEGIN
	UPDATE register SET dptdate = convert(datetime, @mp_dptdate) WHERE register = @mp_register AND acct = @mp_acct
END
GO
-- ModifyGstPackagesDA:void
CREATE PROCEDURE hy2005_cashier_p_UpdatePackageResvation
	@mp_packages varchar(60), @mp_register int
AS
BEGIN
	UPDATE register SET packages = @mp_packages WHERE register = @mp_register
END
GO
-- GetIfSecretAcctDA:string
CREATE PROCEDURE hy2005_Cashier_P_GetIfSecretAcct
	@mp_acct int
AS
BEGIN
	SELECT CASE WHEN secret = 1 THEN N'是' ELSE N'否' END FROM account WHERE acct = @mp_acct
END
GO
-- GetGuestConsumMarkDA:string
CREATE PROCEDURE hy2005_cashier_p_GetGuestConsumMark
	@mp_register int
AS
BEGIN
	SELECT consummark FROM register WHERE register = @mp_register
END
GO
-- GetPhotoDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_Photo_Select
	@mp_acct int, @mp_accttype int
AS
BEGIN
	SELECT serial, imagedescp, imagearray, imagesize, clerk, createdate FROM photo
	WHERE acct = @mp_acct AND accttype = @mp_accttype ORDER BY serial
END
GO
-- InsertPhotoDA:void
CREATE PROCEDURE hy2005_cashier_p_Photo_insert
	@mp_acct int, @mp_accttype int, @mp_imageDescp varchar(60), @mp_imageArray image, @mp_imageSize int,
	@mp_clerk varchar(4)
AS
BEGIN
	INSERT INTO photo (acct, accttype, imagedescp, imagearray, imagesize, clerk)
	VALUES (@mp_acct, @mp_accttype, @mp_imageDescp, @mp_imageArray, @mp_imageSize, @mp_clerk)
END
GO
-- SendCheckRoomMsgDA:void
CREATE PROCEDURE hy2005_rmmanage_p_rminspect
	@mp_userid varchar(20), @mp_Module varchar(10), @mp_Clerk varchar(4), @mp_operation tinyint,
	@mp_room varchar(8000), @mp_serial varchar(8000), @mp_dealname nvarchar(60)
AS
BEGIN
	-- Sends a room inspection request (rooms and the items to check) to housekeeping.
	INSERT INTO rminspect (room, serials, operation, dealname, clerk, userid, module)
	VALUES (@mp_room, @mp_serial, @mp_operation, @mp_dealname, @mp_Clerk, @mp_userid, @mp_Module)
END
GO

-- ==== Account freeze/close & special accounts ====
-- AccountCloseDA:int
CREATE PROCEDURE hy2005_cashier_p_frozeacct
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_room varchar(10), @mp_module nvarchar(60),
	@mp_clerk varchar(4), @mp_success tinyint OUTPUT
AS
BEGIN
	-- Freezes the account (no posting, settling or transfer); refused (0) when it is frozen already.
	UPDATE account SET frozen = 1 WHERE acct = @mp_acct AND frozen = 0
	SET @mp_success = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END
END
GO
-- AccountFreeDA:int
CREATE PROCEDURE hy2005_cashier_p_canclefrozeacct
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_room varchar(10), @mp_module nvarchar(60),
	@mp_clerk varchar(4), @mp_success tinyint OUTPUT
AS
BEGIN
	UPDATE account SET frozen = 0 WHERE acct = @mp_acct AND frozen = 1
	SET @mp_success = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END
END
GO
-- SetCancleForSpecialAcctDA:int
CREATE PROCEDURE hy2005_cashier_p_tamain_leave
	@mp_acct int, @mp_clerk varchar(4), @mp_success tinyint OUTPUT
AS
BEGIN
	-- Closes a special account; refused (0) while it has open items.
	SET @mp_success = 0
	IF EXISTS (SELECT * FROM trans WHERE acct = @mp_acct AND status = 0) RETURN
	UPDATE account SET status = 'O' WHERE acct = @mp_acct AND accttype = 3 AND status <> 'O'
	SET @mp_success = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END
END
GO
-- GetSpecialListDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_getspeciallistNew
	@mp_TaNo varchar(30), @mp_ChnName varchar(100), @mp_contact varchar(60), @mp_orgdate1 varchar(20),
	@mp_orgdate2 varchar(20), @mp_status varchar(10), @mp_acct varchar(20), @mp_phone varchar(30),
	@mp_clerk varchar(5), @mp_top int, @mp_nopost tinyint, @mp_pageNumber int, @mp_pageRows int
AS
BEGIN
	-- Special accounts by the filters ('' or 0 = any), at most @mp_top rows (0 = no cap), one page
	-- of @mp_pageRows rows (all rows when it is 0).
	DECLARE @base int
	DELETE FROM page_buf
	INSERT INTO page_buf (id) SELECT acct FROM account
	WHERE accttype = 3 AND (@mp_TaNo = '' OR tano = @mp_TaNo) AND (@mp_ChnName = '' OR name LIKE '%' + @mp_ChnName + '%')
		AND (@mp_contact = '' OR contact LIKE '%' + @mp_contact + '%')
		AND (@mp_orgdate1 = '' OR convert(char(10), orgdate, 120) >= @mp_orgdate1)
		AND (@mp_orgdate2 = '' OR convert(char(10), orgdate, 120) <= @mp_orgdate2)
		AND (@mp_status = '' OR status = @mp_status) AND (@mp_acct = '' OR cast(acct AS varchar(20)) = @mp_acct)
		AND (@mp_phone = '' OR phone = @mp_phone) AND (@mp_clerk = '' OR clerk = @mp_clerk)
		AND (@mp_nopost = 0 OR nopost = @mp_nopost)
	ORDER BY acct
	SELECT @base = min(pos) FROM page_buf
	SELECT a.acct, a.tano, a.name, a.contact, a.phone, a.orgdate, a.status, a.frozen, a.spstatus, a.sptype, a.clerk, a.nopost
	FROM account a JOIN page_buf p ON p.id = a.acct
	WHERE (@mp_top <= 0 OR p.pos - @base < @mp_top) AND (@mp_pageRows <= 0
		OR p.pos - @base BETWEEN (@mp_pageNumber - 1) * @mp_pageRows AND @mp_pageNumber * @mp_pageRows - 1)
	ORDER BY p.pos
END
GO
-- SpecialAcctCancelOrResumeDA:string
CREATE PROCEDURE hy2005_cashier_p_specialacct_cancelorResume
	@mp_acct int, @mp_clerk varchar(5), @mp_module nvarchar(60), @mp_success tinyint OUTPUT
AS
BEGIN
	-- Suspends a special account, or resumes a suspended one.
	UPDATE account SET spstatus = 1 - spstatus WHERE acct = @mp_acct AND accttype = 3
	SET @mp_success = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END
END
GO
-- SpecialAcctFrozeOrDefrozeDA:string
CREATE PROCEDURE hy2005_cashier_p_specialacct_frozeordefroze
	@mp_acct int, @mp_clerk varchar(5), @mp_module nvarchar(60), @mp_success tinyint OUTPUT
AS
BEGIN
	-- Freezes a special account, or frees a frozen one.
	UPDATE account SET frozen = 1 - frozen WHERE acct = @mp_acct AND accttype = 3
	SET @mp_success = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END
END
GO
-- SpecialAcctDeleteDA:string
CREATE PROCEDURE hy2005_cashier_p_specialacct_delete
	@mp_acct int, @mp_clerk varchar(5), @mp_module nvarchar(60), @mp_success tinyint OUTPUT
AS
BEGIN
	-- Deletes a special account that never had an item; refused (0) otherwise.
	SET @mp_success = 0
	IF EXISTS (SELECT * FROM trans WHERE acct = @mp_acct) RETURN
	DELETE FROM account WHERE acct = @mp_acct AND accttype = 3
	SET @mp_success = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END
END
GO
-- GetSpecialAcctTypeDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_GetSpecialAcctType
AS
BEGIN
	SELECT type, descp FROM special_type ORDER BY type
END
GO

-- ==== Member card / YKT stored-value card ====
-- inCashierTransferToMemberDA:string[]
CREATE PROCEDURE hy2005_cashier_p_tranfertomember
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_room varchar(10), @mp_folio varchar(1),
	@mp_autotranfer tinyint, @mp_transcode int, @mp_txtocardid int, @mp_txtomemcardno varchar(30),
	@mp_remarks nvarchar(100), @mp_type smallint, @mp_seriallist varchar(8000), @mp_selectdebit varchar(30),
	@mp_selectdeposit varchar(30), @mp_selectpayment varchar(30), @mp_clerk varchar(5),
	@mp_userid varchar(30), @mp_module nvarchar(60), @mp_success tinyint OUTPUT,
	@mp_receiptno int OUTPUT
AS
BEGIN
	-- Pays the selected open items from a member card whose balance covers them: they are
	-- settled under a new receipt with a payment item of @mp_transcode naming the card.
	DECLARE @sum money, @bal real, @bdate varchar(10)
	SELECT @mp_success = 0, @mp_receiptno = 0
	SELECT @bal = balance FROM memcard WHERE cardno = @mp_txtomemcardno
	IF @bal IS NULL RETURN
	IF NOT EXISTS (SELECT * FROM trans WHERE status = 0 AND acct = @mp_acct
		AND ((@mp_seriallist <> '' AND ',' + @mp_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@mp_seriallist = '' AND folio = @mp_folio))) RETURN
	SELECT @sum = sum(amount) FROM trans WHERE status = 0 AND acct = @mp_acct
		AND ((@mp_seriallist <> '' AND ',' + @mp_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@mp_seriallist = '' AND folio = @mp_folio))
	IF @sum > @bal RETURN
	SELECT @bdate = value FROM systeminfo WHERE code = 'HotelDate'
	INSERT INTO receipt (acct, accttype, register, room, kind, amount, clerk, userid, comment, yktcardno)
	VALUES (@mp_acct, @mp_accttype, @mp_register, @mp_room, 'M', @sum, @mp_clerk, @mp_userid, @mp_remarks, @mp_txtomemcardno)
	SET @mp_receiptno = SCOPE_IDENTITY()
	UPDATE trans SET status = 1, receiptno = @mp_receiptno WHERE status = 0 AND acct = @mp_acct
		AND ((@mp_seriallist <> '' AND ',' + @mp_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%') OR (@mp_seriallist = '' AND folio = @mp_folio))
	INSERT INTO trans (acct, accttype, register, room, folio, transcode, amount, comment, clerk, module, bdate, status, receiptno, yktcardno)
	VALUES (@mp_acct, @mp_accttype, @mp_register, @mp_room, @mp_folio, @mp_transcode, -@sum, @mp_remarks, @mp_clerk,
		@mp_module, @bdate, 1, @mp_receiptno, @mp_txtomemcardno)
	UPDATE memcard SET balance = balance - @sum WHERE cardno = @mp_txtomemcardno
	SET @mp_success = 1
END
GO
-- inCashierYKTToMemPointDA:string
CREATE PROCEDURE hy2005_cashier_p_tomempoint
	@mp_acct int, @mp_register int, @mp_accttype tinyint, @mp_room varchar(10), @mp_receiptno int,
	@mp_txtomemcardno varchar(20), @mp_clerk varchar(5), @mp_userid varchar(30),
	@mp_module nvarchar(60), @mp_success tinyint OUTPUT
AS
BEGIN
	-- Credits the amount of the account's receipt as points to the member card.
	DECLARE @amt money
	SELECT @amt = amount FROM receipt WHERE receiptno = @mp_receiptno AND acct = @mp_acct AND status = 0
	SET @mp_success = 0
	IF @amt IS NULL RETURN
	UPDATE memcard SET point = point + @amt WHERE cardno = @mp_txtomemcardno
	SET @mp_success = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END
END
GO
-- GetMemberCardNoDA:string
CREATE PROCEDURE hy2005_cashier_p_GetMemCardNo
	@mp_acct int, @mp_accttype tinyint
AS
BEGIN
	SELECT memcardno FROM account WHERE acct = @mp_acct
END
GO
-- GetMemberCardBalanceDA:string
CREATE PROCEDURE hy2005_Cashier_p_GetMemCardBalance
	@mp_CardID varchar(10), @mp_Password varchar(15), @mp_Balance real OUTPUT
AS
BEGIN
	SELECT @mp_Balance = balance FROM memcard WHERE cardid = @mp_CardID AND password = @mp_Password
END
GO
-- GetMemberCardNameDA:string[]
CREATE PROCEDURE hy2005_cashier_p_GetMemCardName
	@mp_CardID varchar(10), @mp_Password varchar(15), @mp_CardName varchar(60) OUTPUT,
	@mp_CardNo varchar(40) OUTPUT
AS
BEGIN
	SELECT @mp_CardName = name, @mp_CardNo = cardno FROM memcard WHERE cardid = @mp_CardID AND password = @mp_Password
END
GO
-- GetMemberCardIfExistDA:string
CREATE PROCEDURE hy2005_cashier_p_GetMemCardIfExist
	@mp_CardID varchar(10), @mp_Password varchar(15), @mp_ChkCard smallint OUTPUT
AS
BEGIN
	-- 0 no such card, 1 card and password right, 2 wrong password, 3 card reported bad.
	SET @mp_ChkCard = 0
	IF EXISTS (SELECT * FROM memcard WHERE cardid = @mp_CardID) SET @mp_ChkCard = 2
	IF EXISTS (SELECT * FROM memcard WHERE cardid = @mp_CardID AND password = @mp_Password) SET @mp_ChkCard = 1
	IF EXISTS (SELECT * FROM memcard m JOIN badcard b ON b.cardno = m.cardno WHERE m.cardid = @mp_CardID) SET @mp_ChkCard = 3
END
GO
-- GetMemberCardIfExistByCompanyDA:string[]
CREATE PROCEDURE hy2005_cashier_p_GetMemCardIfExistByCompany
	@mp_Company varchar(40), @mp_Password varchar(15), @mp_ChkCard smallint OUTPUT,
	@mp_CardID varchar(10) OUTPUT
AS
BEGIN
	-- As GetMemCardIfExist, for the card of a company; @mp_CardID names the card found.
	SELECT @mp_ChkCard = 0, @mp_CardID = ''
	SELECT @mp_ChkCard = 2, @mp_CardID = cardid FROM memcard WHERE company = @mp_Company
	IF EXISTS (SELECT * FROM memcard WHERE company = @mp_Company AND password = @mp_Password) SET @mp_ChkCard = 1
	IF EXISTS (SELECT * FROM memcard m JOIN badcard b ON b.cardno = m.cardno WHERE m.company = @mp_Company) SET @mp_ChkCard = 3
END
GO
-- IfExistInBadNoFormDA:int
CREATE PROCEDURE hy2005_Cashier_p_IfBadCardNo
	@mp_CardNo varchar(30)
AS
BEGIN
	SELECT count(*) FROM badcard WHERE cardno = @mp_CardNo
END
GO
-- InsertYKTTransDiscountDA:void
CREATE PROCEDURE hy2005_cashier_p_insertTransByYKTDiscount
	@mp_acct int, @mp_accttype int, @mp_register int, @mp_discount float, @mp_transcode smallint,
	@mp_cardNo varchar(20), @mp_folio varchar(1)
AS
BEGIN
	-- Posts the card discount on the folio: (1 - @mp_discount) of its open charges, as a credit.
	DECLARE @amt money
	SELECT @amt = round(isnull(sum(amount), 0) * (1 - @mp_discount), 2) FROM trans
	WHERE acct = @mp_acct AND register = @mp_register AND folio = @mp_folio AND status = 0 AND amount > 0
	INSERT INTO trans (acct, accttype, register, folio, transcode, amount, bdate, yktcardno, ykttype)
	VALUES (@mp_acct, @mp_accttype, @mp_register, @mp_folio, @mp_transcode, -@amt,
		(SELECT value FROM systeminfo WHERE code = 'HotelDate'), @mp_cardNo, 3)
END
GO
-- InsertYKTTransDiscount_GetDiscountAmountDA:string
CREATE PROCEDURE hy2005_cashier_p_insertYKTTransDiscount_GetAmount
	@mp_acct int, @mp_accttype int, @mp_register int, @mp_discount float, @mp_transcode smallint,
	@mp_folio varchar(1)
AS
BEGIN
	SELECT round(isnull(sum(amount), 0) * (1 - @mp_discount), 2) FROM trans
	WHERE acct = @mp_acct AND register = @mp_register AND folio = @mp_folio AND status = 0 AND amount > 0
END
GO
-- InsertYKTTransDiscount_GetAmountBySerialDA:string
CREATE PROCEDURE hy2005_cashier_p_insertYKTTransDiscount_GetAmountBySerial
	@mp_transcode smallint, @mp_discount float, @mp_SerialList varchar(8000)
AS
BEGIN
	SELECT round(isnull(sum(amount), 0) * (1 - @mp_discount), 2) FROM trans
	WHERE ',' + @mp_SerialList + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%' AND status = 0 AND amount > 0
END
GO
-- InsertTransDiscountBySerialDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_insertTransYKTDiscountBySerial
	@mp_discount float, @mp_transcode smallint, @mp_cardNo varchar(20), @mp_serial varchar(8000)
AS
BEGIN
	-- Posts the card discount of the listed items on the account of the first of them, and
	-- returns the new item.
	DECLARE @first int, @amt money
	SELECT @first = min(serial), @amt = round(isnull(sum(amount), 0) * (1 - @mp_discount), 2) FROM trans
	WHERE ',' + @mp_serial + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%' AND status = 0 AND amount > 0
	INSERT INTO trans (acct, accttype, register, room, folio, transcode, amount, bdate, yktcardno, ykttype)
	SELECT acct, accttype, register, room, folio, @mp_transcode, -@amt, (SELECT value FROM systeminfo WHERE code = 'HotelDate'),
		@mp_cardNo, 3
	FROM trans WHERE serial = @first
	SELECT serial, acct, register, folio, transcode, amount, yktcardno FROM trans WHERE serial = SCOPE_IDENTITY()
END
GO
-- GetTransListByReceiptNoDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_insertYKTTrans_GetTransByReceipt
	@mp_receipt int
AS
BEGIN
	SELECT serial, acct, accttype, register, folio, transcode, amount, yktcardno, ykttype FROM trans
	WHERE receiptno = @mp_receipt ORDER BY serial
END
GO
-- UpdateTransYKTCardNoIfIsYKTDA:void
CREATE PROCEDURE hy2005_cashier_p_insertYKTTrans_WriteCardNo
	@mp_cardno varchar(20), @mp_receiptno int, @mp_Balance float, @mp_SaveAmount float,
	@mp_TotalComm float, @mp_Point float, @mp_IsPoint tinyint
AS
BEGIN
	-- Writes the card on the receipt and the card's new balance (and points when @mp_IsPoint = 1).
	UPDATE receipt SET yktcardno = @mp_cardno WHERE receiptno = @mp_receiptno
	UPDATE memcard SET balance = @mp_Balance, point = CASE WHEN @mp_IsPoint = 1 THEN @mp_Point ELSE point END
	WHERE cardno = @mp_cardno
END
GO
-- GetYKTTypeByInvoiceDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_insertYKTTrans_GetYKTTypeByInvoice
	@mp_ReceiptNo int
AS
BEGIN
	SELECT m.cardtype, m.cardno, m.balance FROM receipt r JOIN memcard m ON m.cardno = r.yktcardno
	WHERE r.receiptno = @mp_ReceiptNo
END
GO
-- CancelYKTTransDA:void
CREATE PROCEDURE hy2005_cashier_p_insertYKTTrans_cancelYKTTrans
	@mp_receiptno int, @mp_cardno varchar(20)
AS
BEGIN
	-- Takes back a card payment: the card gets the amount back, the paid items open again, the
	-- receipt is cancelled.
	UPDATE memcard SET balance = balance - (SELECT isnull(sum(amount), 0) FROM trans
		WHERE receiptno = @mp_receiptno AND yktcardno = @mp_cardno AND ykttype = 0)
	WHERE cardno = @mp_cardno
	DELETE FROM trans WHERE receiptno = @mp_receiptno AND yktcardno = @mp_cardno AND ykttype = 0
	UPDATE trans SET status = 0, receiptno = 0 WHERE receiptno = @mp_receiptno
	UPDATE receipt SET status = 1 WHERE receiptno = @mp_receiptno
END
GO
-- GetTransGiftDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_insertYKTTrans_GetTransGift
	@mp_acct int, @mp_accttype int, @mp_register int, @mp_transcode int, @mp_folio varchar(1)
AS
BEGIN
	-- The gift vouchers the folio's open charges earn with code @mp_transcode.
	SELECT face, minamount FROM gift WHERE transcode = @mp_transcode AND minamount <= (SELECT isnull(sum(amount), 0)
		FROM trans WHERE acct = @mp_acct AND register = @mp_register AND folio = @mp_folio AND status = 0 AND amount > 0)
	ORDER BY minamount DESC
END
GO
-- GetTransGiftBySerialDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_insertYKTTrans_GetTransGiftBySerial
	@mp_transcode smallint, @mp_seriallist varchar(8000)
AS
BEGIN
	SELECT face, minamount FROM gift WHERE transcode = @mp_transcode AND minamount <= (SELECT isnull(sum(amount), 0)
		FROM trans WHERE ',' + @mp_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%' AND status = 0 AND amount > 0)
	ORDER BY minamount DESC
END
GO
-- InsertTransByMemGiftDA:string
CREATE PROCEDURE hy2005_cashier_p_insertYKTTrans_insertTransGift
	@mp_acct int, @mp_accttype int, @mp_register int, @mp_transcode int, @mp_amount float,
	@mp_cardNo varchar(20), @mp_folio varchar(1), @mp_retSerial int OUTPUT
AS
BEGIN
	-- Books a gift of @mp_amount onto the card, recorded on the account as a closed item of
	-- kind 2 (the guest is not charged), and returns its serial.
	INSERT INTO trans (acct, accttype, register, folio, transcode, amount, bdate, status, yktcardno, ykttype)
	VALUES (@mp_acct, @mp_accttype, @mp_register, @mp_folio, @mp_transcode, @mp_amount,
		(SELECT value FROM systeminfo WHERE code = 'HotelDate'), 1, @mp_cardNo, 2)
	SET @mp_retSerial = SCOPE_IDENTITY()
	UPDATE memcard SET balance = balance + @mp_amount WHERE cardno = @mp_cardNo
END
GO
-- GetTransYKTSaveAmountDA:string
CREATE PROCEDURE hy2005_cashier_p_insertYKTTrans_GetSaveAmountBySerial
	@mp_seriallist varchar(8000)
AS
BEGIN
	SELECT isnull(sum(amount), 0) FROM trans WHERE ',' + @mp_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%' AND ykttype = 1 AND status <> 2
END
GO
-- InsertTransSaveAmountDA:string
CREATE PROCEDURE hy2005_cashier_p_insertYKTTrans_insertTransSaveAmount
	@mp_acct int, @mp_accttype int, @mp_register int, @mp_amount float, @mp_cardNo varchar(20),
	@mp_folio varchar(1), @mp_clerk varchar(5), @mp_retserial int OUTPUT
AS
BEGIN
	-- Tops the card up by @mp_amount, charged to the account (code of setting 'SaveAmountCode');
	-- returns the item's serial.
	INSERT INTO trans (acct, accttype, register, folio, transcode, amount, clerk, bdate, yktcardno, ykttype)
	VALUES (@mp_acct, @mp_accttype, @mp_register, @mp_folio,
		(SELECT cast(value AS smallint) FROM systeminfo WHERE code = 'SaveAmountCode'), @mp_amount, @mp_clerk,
		(SELECT value FROM systeminfo WHERE code = 'HotelDate'), @mp_cardNo, 1)
	SET @mp_retserial = SCOPE_IDENTITY()
	UPDATE memcard SET balance = balance + @mp_amount WHERE cardno = @mp_cardNo
END
GO
-- GetCancelReceiptYKTSerialDA:string
CREATE PROCEDURE hy2005_cashier_p_insertYKTTrans_cancelYKTGetSerial
	@mp_receiptno int, @mp_cardno varchar(20), @mp_type tinyint
AS
BEGIN
	SELECT min(serial) FROM trans WHERE receiptno = @mp_receiptno AND yktcardno = @mp_cardno AND ykttype = @mp_type
END
GO
-- CancelReceiptTransYKTBySerialDA:void
CREATE PROCEDURE hy2005_cashier_p_insertYKTTrans_cancelYKTTransBySerial
	@mp_serial varchar(8000), @mp_type tinyint
AS
BEGIN
	-- Voids the listed card items of kind @mp_type (status 2) and takes their amount off the card.
	DECLARE @card varchar(20), @amt money
	SELECT @card = max(yktcardno), @amt = isnull(sum(amount), 0) FROM trans
	WHERE ',' + @mp_serial + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%' AND ykttype = @mp_type AND status <> 2
	UPDATE memcard SET balance = balance - @amt WHERE cardno = @card
	UPDATE trans SET status = 2 WHERE ',' + @mp_serial + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%' AND ykttype = @mp_type
END
GO
-- GetGstMemCardNoDA:string
CREATE PROCEDURE hy2005_cashier_p_insertYKTTrans_GetGstMemCard
	@mp_acct int
AS
BEGIN
	SELECT memcardno FROM account WHERE acct = @mp_acct
END
GO
-- UpDateReceiptYKTCardNoDA:void
CREATE PROCEDURE hy2005_cashier_p_insertYKTTrans_UpDateReceipt
	@mp_receiptno int, @mp_yktcardno varchar(20), @mp_isgrpcard tinyint
AS
BEGIN
	UPDATE receipt SET yktcardno = @mp_yktcardno, isgrpcard = @mp_isgrpcard WHERE receiptno = @mp_receiptno
END
GO
-- GetMemCardInforByInvoiceDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_insertYKTTrans_GetMemCardInforByInvoice
	@mp_receiptno int
AS
BEGIN
	SELECT a.memcardno, r.yktcardno, r.isgrpcard FROM receipt r JOIN account a ON a.acct = r.acct
	WHERE r.receiptno = @mp_receiptno
END
GO
-- GetIfExistDebitTransForYKTDA:int
CREATE PROCEDURE hy2005_cashier_p_IfExistDebitTransForYKT
	@mp_acct int, @mp_accttype int, @mp_register int
AS
BEGIN
	-- Open card payments on the stay.
	SELECT count(*) FROM trans WHERE acct = @mp_acct AND register = @mp_register AND status = 0
		AND yktcardno <> '' AND amount < 0
END
GO
-- GetIfExistDebittransForYKTBySerialDA:int
CREATE PROCEDURE hy2005_cashier_p_IfExistDebitTransForYKTBySerial
	@mp_seriallist varchar(4000)
AS
BEGIN
	SELECT count(*) FROM trans WHERE ',' + @mp_seriallist + ',' LIKE '%,' + cast(serial AS varchar(12)) + ',%' AND status = 0 AND yktcardno <> '' AND amount < 0
END
GO

-- ==== Record locks (sdp_lock) ====
-- InsertSdpLockDA:void
CREATE PROCEDURE hy2005_cashier_p_sdp_lock_insert
	@mp_KeyValue varchar(200), @mp_TableName varchar(50), @mp_UserID varchar(100),
	@mp_KeyName varchar(50), @mp_IPAddress varchar(20)
AS
BEGIN
	-- Locks a record for a user; an error when another user holds it.
	IF EXISTS (SELECT * FROM sdp_lock WHERE keyvalue = @mp_KeyValue AND tablename = @mp_TableName AND keyname = @mp_KeyName
		AND (userid <> @mp_UserID OR ipaddress <> @mp_IPAddress))
	BEGIN
		RAISERROR('The record is locked by another user', 16, 1)
		RETURN
	END
	DELETE FROM sdp_lock WHERE keyvalue = @mp_KeyValue AND tablename = @mp_TableName AND keyname = @mp_KeyName
	INSERT INTO sdp_lock (keyvalue, tablename, keyname, userid, ipaddress)
	VALUES (@mp_KeyValue, @mp_TableName, @mp_KeyName, @mp_UserID, @mp_IPAddress)
END
GO
-- DeleteSpdLockDA:void
CREATE PROCEDURE hy2005_cashier_p_sdp_lock_delete
	@mp_KeyValue varchar(200), @mp_TableName varchar(50), @mp_KeyName varchar(50)
AS
BEGIN
	DELETE FROM sdp_lock WHERE keyvalue = @mp_KeyValue AND tablename = @mp_TableName AND keyname = @mp_KeyName
END
GO
-- IfExistSdpLockDA:string
CREATE PROCEDURE hy2005_cashier_p_sdp_lock_IfExist
	@mp_KeyValue varchar(200), @mp_TableName varchar(50), @mp_KeyName varchar(50)
AS
BEGIN
	SELECT userid AS USERID, ipaddress AS IPAddress, locktime FROM sdp_lock
	WHERE keyvalue = @mp_KeyValue AND tablename = @mp_TableName AND keyname = @mp_KeyName
END
GO
-- IfExistSdpLockLocalhostDA:string
CREATE PROCEDURE hy2005_cashier_p_sdp_lock_IfExistLocal
	@mp_KeyValue varchar(200), @mp_TableName varchar(50), @mp_keyName varchar(50),
	@mp_IPAddress varchar(20)
AS
BEGIN
	-- Locks on the record held from this address.
	SELECT count(*) FROM sdp_lock WHERE keyvalue = @mp_KeyValue AND tablename = @mp_TableName AND keyname = @mp_keyName
		AND ipaddress = @mp_IPAddress
END
GO
-- InsertSdpLockNewDA:string[]
CREATE PROCEDURE hy2005_cashier_p_sdp_lock_new_insert
	@mp_KeyValue varchar(200), @mp_TableName varchar(50), @mp_UserID varchar(100),
	@mp_KeyName varchar(50), @mp_IPAddress varchar(20), @mp_success int OUTPUT,
	@mp_message varchar(50) OUTPUT
AS
BEGIN
	-- Locks a record for a user: 1, or 0 with the holder in @mp_message when another user holds it.
	DECLARE @holder varchar(100)
	SELECT @holder = userid FROM sdp_lock WHERE keyvalue = @mp_KeyValue AND tablename = @mp_TableName
		AND keyname = @mp_KeyName AND (userid <> @mp_UserID OR ipaddress <> @mp_IPAddress)
	IF @holder IS NOT NULL
	BEGIN
		SELECT @mp_success = 0, @mp_message = 'locked by ' + @holder
		RETURN
	END
	DELETE FROM sdp_lock WHERE keyvalue = @mp_KeyValue AND tablename = @mp_TableName AND keyname = @mp_KeyName
	INSERT INTO sdp_lock (keyvalue, tablename, keyname, userid, ipaddress)
	VALUES (@mp_KeyValue, @mp_TableName, @mp_KeyName, @mp_UserID, @mp_IPAddress)
	SELECT @mp_success = 1, @mp_message = ''
END
GO
-- DeltetSdpLockNewDA:void
CREATE PROCEDURE hy2005_cashier_p_sdp_lock_new_delete
	@mp_KeyValue varchar(200), @mp_TableName varchar(50), @mp_UserID varchar(100),
	@mp_KeyName varchar(50), @mp_IPAddress varchar(20)
AS
BEGIN
	DELETE FROM sdp_lock WHERE keyvalue = @mp_KeyValue AND tablename = @mp_TableName AND keyname = @mp_KeyName
		AND userid = @mp_UserID AND ipaddress = @mp_IPAddress
END
GO

-- ==== System info, search menus, print temp ====
-- GetHotelDateDA:string
CREATE PROCEDURE hy2005_Cashier_P_GetHotelDate
AS
BEGIN
	SELECT value FROM systeminfo WHERE code = 'HotelDate'
END
GO
-- GetSqlServerTimeDA:string
CREATE PROCEDURE hy2005_cashier_p_GetSqlServerTime
AS
BEGIN
	SELECT convert(char(19), getdate(), 120)
END
GO
-- GetCodeValueFromSystemInforDA:string
CREATE PROCEDURE hy2005_cashier_p_GetCodeBySystemInfo
	@mp_strTemp varchar(30), @mp_returnValue varchar(100) OUTPUT
AS
BEGIN
	SELECT @mp_returnValue = value FROM systeminfo WHERE code = @mp_strTemp
END
GO
-- GetValueFromSystemInforDA:string
CREATE PROCEDURE hy2005_Cashier_P_GetValueFromSystemInfor
	@mp_code varchar(30)
AS
BEGIN
	SELECT value FROM systeminfo WHERE code = @mp_code
END
GO
-- GetTitleFastSearchMenuDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_JZTitleBtFaseSerach
AS
BEGIN
	SELECT id, title, field FROM fastsearch_menu ORDER BY id
END
GO
-- GetAcctListByFastSearchMenuDA:DataSet
CREATE PROCEDURE hy2005_cashier_p_GetAcctListByFastSearch
	@mp_sqlstr varchar(3000), @mp_pageNumber int, @mp_pageRows int
AS
BEGIN
	-- Accounts whose number, name or room holds the search text, one page of @mp_pageRows rows
	-- (all when it is 0). The text is matched, not run: this database takes no dynamic SQL.
	DECLARE @base int
	DELETE FROM page_buf
	INSERT INTO page_buf (id) SELECT a.acct FROM account a
	WHERE @mp_sqlstr = '' OR a.name LIKE '%' + @mp_sqlstr + '%' OR cast(a.acct AS varchar(12)) = @mp_sqlstr
		OR EXISTS (SELECT * FROM register r WHERE r.acct = a.acct AND r.status = 'I' AND r.room = @mp_sqlstr)
	ORDER BY a.acct
	SELECT @base = min(pos) FROM page_buf
	SELECT a.acct, a.accttype, a.name, a.status, a.grpacct, a.company FROM account a JOIN page_buf p ON p.id = a.acct
	WHERE @mp_pageRows <= 0 OR p.pos - @base BETWEEN (@mp_pageNumber - 1) * @mp_pageRows AND @mp_pageNumber * @mp_pageRows - 1
	ORDER BY p.pos
END
GO
-- InserttmpSelPrintDA:void
CREATE PROCEDURE hy2005_cashier_p_tmpSelPrint_insert
	@mp_clerk varchar(5), @mp_userid varchar(20), @mp_seriallist varchar(7000)
AS
BEGIN
	DELETE FROM tmpselprint WHERE clerk = @mp_clerk AND userid = @mp_userid
	INSERT INTO tmpselprint (clerk, userid, seriallist) VALUES (@mp_clerk, @mp_userid, @mp_seriallist)
END
GO
-- DeletetmpSelPrintDA:void
CREATE PROCEDURE hy2005_cashier_p_tmpSelPrint_delete
	@mp_clerk varchar(5), @mp_userid varchar(20)
AS
BEGIN
	DELETE FROM tmpselprint WHERE clerk = @mp_clerk AND userid = @mp_userid
END
GO
-- SelecttmpSelPrintDA:string
CREATE PROCEDURE hy2005_cashier_p_tmpSelPrint_select
	@mp_clerk varchar(5), @mp_userid varchar(20)
AS
BEGIN
	SELECT seriallist FROM tmpselprint WHERE clerk = @mp_clerk AND userid = @mp_userid
END
GO
