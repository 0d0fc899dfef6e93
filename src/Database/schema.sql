-- Tables and stored procedures that the library calls in its PG, WebAdmin and ODIN databases.
-- db/start.sh loads this file into each of the three (MariaDB stands in for SQL Server here).

-- Order managers and the users they serve (WebAdmin).
CREATE TABLE tbl_WAManager (
    sManagerIP VARCHAR(50) NOT NULL PRIMARY KEY,
    sManagerVersion VARCHAR(20) NOT NULL,
    sMsmqPath VARCHAR(200) NOT NULL,
    sOMConString VARCHAR(500) NOT NULL DEFAULT '',
    sDealerId VARCHAR(16) NOT NULL DEFAULT '',
    sStatus VARCHAR(5) NOT NULL DEFAULT '0'
);

CREATE TABLE tbl_WAUser (
    sUserId VARCHAR(20) NOT NULL,
    sGroupId VARCHAR(16) NOT NULL,
    sManagerIP VARCHAR(50) NOT NULL,
    bOdinUser TINYINT(1) NOT NULL DEFAULT 0,
    PRIMARY KEY (sUserId, sGroupId)
);

-- Bank balance inquiry, fund hold and fund release requests (PG).
CREATE TABLE tbl_PGBankRequestResponse (
    sBankId VARCHAR(20) NOT NULL,
    sTxnRefNo VARCHAR(50) NOT NULL,
    sUserId VARCHAR(20) NOT NULL,
    sGroupId VARCHAR(16) NOT NULL,
    nRequestType INT NOT NULL,
    nBlockedAmount DECIMAL(18, 2) NOT NULL,
    nAvailableBalance DECIMAL(18, 2) NOT NULL,
    bResponseReceived TINYINT(1) NOT NULL,
    sResponseMsg VARCHAR(500) NULL,
    sEnteredBy VARCHAR(20) NOT NULL,
    sHoldBatchId VARCHAR(50) NULL,
    dLastUpdateTime DATETIME NOT NULL,
    PRIMARY KEY (sBankId, sTxnRefNo)
);

-- The bank connection services' state, kept by those services (PG).
CREATE TABLE tbl_PGBankConnectionStatus (
    sBankId VARCHAR(20) NOT NULL PRIMARY KEY,
    bStatus TINYINT(1) NOT NULL,
    sErrorDesc VARCHAR(200) NOT NULL DEFAULT '',
    nMessageMode INT NOT NULL DEFAULT 1
);

-- Bulk fund-hold uploads: valid rows, error rows and each batch's summary (WebAdmin).
CREATE TABLE tbl_AxisHoldUploadBulk (
    nRecordNo INT NOT NULL,
    sUserId VARCHAR(20) NOT NULL,
    nAmount VARCHAR(11) NOT NULL,
    sBatchId VARCHAR(30) NOT NULL
);

CREATE TABLE tbl_AxisHoldUploadError (
    nRecordNo INT NOT NULL,
    sUserId VARCHAR(500) NOT NULL,
    nAmount VARCHAR(500) NOT NULL,
    sBatchId VARCHAR(30) NOT NULL,
    sErrorMsg VARCHAR(200) NOT NULL,
    dLastUpdateTime DATETIME NOT NULL
);

CREATE TABLE tbl_WAAxisHoldUpload (
    sBatchId VARCHAR(30) NOT NULL PRIMARY KEY,
    nTotalCount INT NOT NULL,
    nFailedCount INT NOT NULL,
    dUpdatedTime DATETIME NOT NULL,
    dUploadedTime DATETIME NOT NULL,
    sEnteredBy VARCHAR(20) NOT NULL,
    sStatus VARCHAR(20) NOT NULL
);

-- Periodicities mapped to each product and exchange for each manager version, and the exchanges
-- each user trades on (PG).
CREATE TABLE tbl_PGProductPeriodicity (
    nProductCode INT NOT NULL,
    sManagerVersion VARCHAR(20) NOT NULL,
    nPGPeriodicityId BIGINT NOT NULL,
    PRIMARY KEY (nProductCode, sManagerVersion, nPGPeriodicityId)
);

CREATE TABLE tbl_PGExchangePeriodicity (
    sExchange VARCHAR(10) NOT NULL,
    sManagerVersion VARCHAR(20) NOT NULL,
    nPGPeriodicityId BIGINT NOT NULL,
    PRIMARY KEY (sExchange, sManagerVersion)
);

CREATE TABLE tbl_PGUserExchange (
    sUserId VARCHAR(20) NOT NULL,
    sExchange VARCHAR(10) NOT NULL,
    PRIMARY KEY (sUserId, sExchange)
);

-- Fund allocation and withdrawal requests (PG and ODIN); the order manager sets bOMConfirmed
-- once it has taken a request. Amounts are in hundredths.
CREATE TABLE tbl_PGFundWithdrawalRequest (
    nId INT AUTO_INCREMENT PRIMARY KEY,
    nFromProduct INT NOT NULL,
    nToProduct INT NOT NULL,
    sUserId VARCHAR(20) NOT NULL,
    nAmount DECIMAL(18, 2) NOT NULL,
    sTxnRefNo VARCHAR(50) NOT NULL,
    sEnteredBy VARCHAR(20) NOT NULL,
    sGroupId VARCHAR(16) NOT NULL,
    sStatus VARCHAR(20) NOT NULL DEFAULT 'PENDING',
    nAdminUser INT NULL,
    bOMConfirmed TINYINT(1) NOT NULL DEFAULT 0,
    dRequestTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    dLastUpdateTime DATETIME NULL
);

-- Each user's balance of each product (PG and ODIN).
CREATE TABLE tbl_PGProductBalance (
    sUserId VARCHAR(20) NOT NULL,
    nProductCode INT NOT NULL,
    sGroupId VARCHAR(16) NOT NULL,
    nAmount DECIMAL(18, 2) NOT NULL,
    PRIMARY KEY (sUserId, nProductCode)
);

CREATE TABLE tbl_PGUniqueID (
    nKey INT NOT NULL PRIMARY KEY,
    nValue BIGINT NOT NULL
);

-- Requests whose confirmation from the order manager timed out (PG).
CREATE TABLE tbl_PGOMSError (
    nId INT AUTO_INCREMENT PRIMARY KEY,
    sTxnRefNo VARCHAR(50) NOT NULL,
    dErrorTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbl_PGPrioritySettings (
    sUserId VARCHAR(20) NOT NULL,
    sGroupId VARCHAR(16) NOT NULL,
    nProductCode INT NOT NULL,
    nPriority INT NOT NULL,
    sActive CHAR(1) NOT NULL DEFAULT 'Y',
    PRIMARY KEY (sUserId, sGroupId, nProductCode)
);

-- Pledge and unpledge requests, one row per ISIN, written by the pledge pages when a request is
-- made; the depository's reply is stored on them (WebAdmin).
CREATE TABLE tbl_WAPledgeRequest (
    nId INT AUTO_INCREMENT PRIMARY KEY,
    ReqId VARCHAR(50) NOT NULL,
    UserId VARCHAR(20) NOT NULL,
    GroupId VARCHAR(16) NOT NULL,
    UserCode VARCHAR(20) NOT NULL DEFAULT '',
    ManagerIP VARCHAR(50) NOT NULL,
    ISIN VARCHAR(12) NOT NULL,
    ISINName VARCHAR(100) NOT NULL DEFAULT '',
    BeneficiaryAccountNumber VARCHAR(20) NOT NULL DEFAULT '',
    CollateralPrice DECIMAL(18, 2) NOT NULL DEFAULT 0,
    HairCutPercentage DECIMAL(5, 2) NOT NULL DEFAULT 0,
    DPQtyToPledge INT NOT NULL DEFAULT 0,
    PoolQtyToPledge INT NOT NULL DEFAULT 0,
    TransactionType VARCHAR(20) NOT NULL DEFAULT 'PLEDGE',
    BORequestorID VARCHAR(50) NOT NULL DEFAULT '',
    Channel VARCHAR(20) NOT NULL DEFAULT '',
    ClientID VARCHAR(20) NOT NULL DEFAULT '',
    ClientDPID VARCHAR(20) NOT NULL DEFAULT '',
    Depository VARCHAR(10) NOT NULL,
    dtExecutionTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    BrokerOrderNo VARCHAR(50) NULL,
    NSDLCDSLReferenceNo VARCHAR(50) NULL,
    ConfirmationStatus VARCHAR(10) NULL,
    ResError VARCHAR(50) NULL,
    ResErrMsg VARCHAR(500) NULL,
    ISINPSN VARCHAR(50) NULL,
    ISINStatus VARCHAR(20) NULL,
    ReferenceNo VARCHAR(50) NULL,
    nQty INT NULL,
    sRemarks VARCHAR(500) NULL,
    sStatus VARCHAR(20) NULL,
    dResponseTime DATETIME NULL
);

DELIMITER //

CREATE PROCEDURE stp_GetUserDetails(IN p_sUserId VARCHAR(20), IN p_sGroupId VARCHAR(16))
BEGIN
    SELECT u.sUserId, u.sGroupId, u.sManagerIP, u.bOdinUser, m.sManagerVersion, m.sMsmqPath, m.sOMConString
    FROM tbl_WAUser u JOIN tbl_WAManager m ON m.sManagerIP = u.sManagerIP
    WHERE u.sUserId = p_sUserId AND u.sGroupId = p_sGroupId;
END //

-- Records a request, or updates the row of the same bank and txn ref no. The hold batch id is
-- NULL when the caller leaves it out.
CREATE PROCEDURE stp_PGUpdateBOBRequestResponse(IN p_sBankId VARCHAR(20), IN p_sTxnRefNo VARCHAR(50),
    IN p_sUserId VARCHAR(20), IN p_sGroupId VARCHAR(16), IN p_nRequestType INT, IN p_nBlockedAmount DECIMAL(18, 2),
    IN p_nAvailableBalance DECIMAL(18, 2), IN p_bResponseReceived TINYINT(1), IN p_sResponseMsg VARCHAR(500),
    IN p_sEnteredBy VARCHAR(20), IN p_sHoldBatchId VARCHAR(50))
BEGIN
    INSERT INTO tbl_PGBankRequestResponse (sBankId, sTxnRefNo, sUserId, sGroupId, nRequestType, nBlockedAmount,
        nAvailableBalance, bResponseReceived, sResponseMsg, sEnteredBy, sHoldBatchId, dLastUpdateTime)
    VALUES (p_sBankId, p_sTxnRefNo, p_sUserId, p_sGroupId, p_nRequestType, p_nBlockedAmount,
        p_nAvailableBalance, p_bResponseReceived, p_sResponseMsg, p_sEnteredBy, p_sHoldBatchId, NOW())
    ON DUPLICATE KEY UPDATE sUserId = p_sUserId, sGroupId = p_sGroupId, nRequestType = p_nRequestType,
        nBlockedAmount = p_nBlockedAmount, nAvailableBalance = p_nAvailableBalance,
        bResponseReceived = p_bResponseReceived, sResponseMsg = p_sResponseMsg, sEnteredBy = p_sEnteredBy,
        sHoldBatchId = IFNULL(p_sHoldBatchId, sHoldBatchId), dLastUpdateTime = NOW();
END //

CREATE PROCEDURE stp_PGBOBCheckTCPConnection(IN p_sBankId VARCHAR(20))
BEGIN
    SELECT bStatus, sErrorDesc, nMessageMode FROM tbl_PGBankConnectionStatus WHERE sBankId = p_sBankId;
END //

-- Inserts a batch's summary row, or updates it; the upload time stays that of the first call.
CREATE PROCEDURE stp_WAUpdateAXISHoldUpload(IN p_sBatchId VARCHAR(30), IN p_nTotalCount INT, IN p_nFailedCount INT,
    IN p_dUpdatedTime DATETIME, IN p_dUploadedTime DATETIME, IN p_sEnteredBy VARCHAR(20), IN p_sStatus VARCHAR(20))
BEGIN
    INSERT INTO tbl_WAAxisHoldUpload (sBatchId, nTotalCount, nFailedCount, dUpdatedTime, dUploadedTime, sEnteredBy, sStatus)
    VALUES (p_sBatchId, p_nTotalCount, p_nFailedCount, p_dUpdatedTime, p_dUploadedTime, p_sEnteredBy, p_sStatus)
    ON DUPLICATE KEY UPDATE nTotalCount = p_nTotalCount, nFailedCount = p_nFailedCount, dUpdatedTime = p_dUpdatedTime,
        sEnteredBy = p_sEnteredBy, sStatus = p_sStatus;
END //

CREATE PROCEDURE stp_GetManagerDealerID(IN p_sManagerIP VARCHAR(50))
BEGIN
    SELECT sDealerId FROM tbl_WAManager WHERE sManagerIP = p_sManagerIP;
END //

-- "0" means the manager is running.
CREATE PROCEDURE stp_GetManagerStatus(IN p_sManagerIP VARCHAR(50))
BEGIN
    SELECT sStatus FROM tbl_WAManager WHERE sManagerIP = p_sManagerIP;
END //

CREATE PROCEDURE stp_GetMappedPeriodicity(IN p_nProductCode INT, IN p_sManagerVersion VARCHAR(20))
BEGIN
    SELECT nPGPeriodicityId FROM tbl_PGProductPeriodicity
    WHERE nProductCode = p_nProductCode AND sManagerVersion = p_sManagerVersion
    ORDER BY nPGPeriodicityId;
END //

CREATE PROCEDURE stp_GetAllExchangeCombinedPeriodicity(IN p_sUserId VARCHAR(20), IN p_sManagerVersion VARCHAR(20))
BEGIN
    SELECT BIT_OR(e.nPGPeriodicityId) FROM tbl_PGUserExchange u
    JOIN tbl_PGExchangePeriodicity e ON e.sExchange = u.sExchange AND e.sManagerVersion = p_sManagerVersion
    WHERE u.sUserId = p_sUserId;
END //

CREATE PROCEDURE stp_PGInsertFundWithdrawalRequest(IN p_nFromProduct INT, IN p_nToProduct INT, IN p_sUserId VARCHAR(20),
    IN p_nAmount DECIMAL(18, 2), IN p_sTxnRefNo VARCHAR(50), IN p_sEnteredBy VARCHAR(20), IN p_sGroupId VARCHAR(16))
BEGIN
    INSERT INTO tbl_PGFundWithdrawalRequest (nFromProduct, nToProduct, sUserId, nAmount, sTxnRefNo, sEnteredBy, sGroupId)
    VALUES (p_nFromProduct, p_nToProduct, p_sUserId, p_nAmount, p_sTxnRefNo, p_sEnteredBy, p_sGroupId);
END //

-- Moves the amount from the user's balance of one product to the other; the move type ('FA') and
-- the reference are the caller's.
CREATE PROCEDURE stp_PGMoveFunds(IN p_nFromProduct INT, IN p_nToProduct INT, IN p_sUserId VARCHAR(20),
    IN p_nAmount DECIMAL(18, 2), IN p_sTxnRefNo VARCHAR(50), IN p_sMoveType VARCHAR(5), IN p_sEnteredBy VARCHAR(20),
    IN p_sGroupId VARCHAR(16))
BEGIN
    INSERT INTO tbl_PGProductBalance (sUserId, nProductCode, sGroupId, nAmount) VALUES (p_sUserId, p_nFromProduct, p_sGroupId, -p_nAmount)
    ON DUPLICATE KEY UPDATE nAmount = nAmount - p_nAmount;
    INSERT INTO tbl_PGProductBalance (sUserId, nProductCode, sGroupId, nAmount) VALUES (p_sUserId, p_nToProduct, p_sGroupId, p_nAmount)
    ON DUPLICATE KEY UPDATE nAmount = nAmount + p_nAmount;
END //

CREATE PROCEDURE stp_GetUniqueID(IN p_nKey INT)
BEGIN
    INSERT INTO tbl_PGUniqueID (nKey, nValue) VALUES (p_nKey, 1) ON DUPLICATE KEY UPDATE nValue = nValue + 1;
    SELECT nValue FROM tbl_PGUniqueID WHERE nKey = p_nKey;
END //

-- "1" once the order manager has confirmed the request, else "0".
CREATE PROCEDURE stp_GetPGTransactionId(IN p_sTxnRefNo VARCHAR(50))
BEGIN
    SELECT IF(EXISTS (SELECT 1 FROM tbl_PGFundWithdrawalRequest WHERE sTxnRefNo = p_sTxnRefNo AND bOMConfirmed = 1), '1', '0');
END //

CREATE PROCEDURE stp_InsertPGOMSError(IN p_sTxnRefNo VARCHAR(50))
BEGIN
    INSERT INTO tbl_PGOMSError (sTxnRefNo) VALUES (p_sTxnRefNo);
END //

-- The flag selects active ('Y', the default) or inactive settings; the group is optional.
CREATE PROCEDURE stp_GetPGPrioritySettings(IN p_sUserId VARCHAR(20), IN p_sFlag CHAR(1), IN p_sGroupId VARCHAR(16))
BEGIN
    SELECT sUserId, sGroupId, nProductCode, nPriority, sActive FROM tbl_PGPrioritySettings
    WHERE sUserId = p_sUserId AND sActive = IFNULL(p_sFlag, 'Y') AND (p_sGroupId IS NULL OR sGroupId = p_sGroupId)
    ORDER BY sGroupId, nPriority;
END //

-- Dates are yyyyMMdd numbers; an empty group or status matches all, and an admin user with an
-- empty client id sees every client's requests.
CREATE PROCEDURE stp_PGGetFundsWithdrawalRequests(IN p_sClientId VARCHAR(20), IN p_sGroupId VARCHAR(16),
    IN p_nFromDate BIGINT, IN p_nToDate BIGINT, IN p_sStatus VARCHAR(20), IN p_nAdminUser INT, IN p_nRecordCount INT)
BEGIN
    SELECT * FROM tbl_PGFundWithdrawalRequest
    WHERE (sUserId = p_sClientId OR (p_nAdminUser = 1 AND IFNULL(p_sClientId, '') = ''))
        AND (IFNULL(p_sGroupId, '') = '' OR sGroupId = p_sGroupId)
        AND CAST(DATE_FORMAT(dRequestTime, '%Y%m%d') AS UNSIGNED) BETWEEN p_nFromDate AND p_nToDate
        AND (IFNULL(p_sStatus, '') = '' OR sStatus = p_sStatus)
    ORDER BY dRequestTime DESC, nId DESC
    LIMIT p_nRecordCount;
END //

CREATE PROCEDURE stp_PGUpdateFundWithdrawalStatus(IN p_sClientId VARCHAR(20), IN p_sTxnRefNo VARCHAR(50),
    IN p_sStatus VARCHAR(20), IN p_nAdminUser INT)
BEGIN
    UPDATE tbl_PGFundWithdrawalRequest SET sStatus = p_sStatus, nAdminUser = p_nAdminUser, dLastUpdateTime = NOW()
    WHERE sUserId = p_sClientId AND sTxnRefNo = p_sTxnRefNo;
END //

CREATE PROCEDURE stp_PGDeleteFundAllocation(IN p_sTxnRefNo VARCHAR(50))
BEGIN
    DELETE FROM tbl_PGFundWithdrawalRequest WHERE sTxnRefNo = p_sTxnRefNo;
END //

-- Flag 'A' sums all the user's products, 'S' gives the one product; the group is optional.
CREATE PROCEDURE stp_PGGetProductBalance(IN p_nProductCode INT, IN p_sUserId VARCHAR(20), IN p_sFlag CHAR(1), IN p_sGroupId VARCHAR(16))
BEGIN
    SELECT IFNULL(SUM(nAmount), 0) AS nAmount FROM tbl_PGProductBalance
    WHERE sUserId = p_sUserId AND (p_sFlag = 'A' OR nProductCode = p_nProductCode)
        AND (p_sGroupId IS NULL OR sGroupId = p_sGroupId);
END //

-- Stores a depository's reply on the rows of the request: mode 'Add' for a pledge reply, 'Update'
-- for an inquiry reply, which keeps the broker order number and reference already stored. Each
-- detail of the records/detail XML gives its ISIN's PSN, status, reference and remark. Returns
-- the request's rows.
CREATE PROCEDURE stp_WAInsertAndUpdatePledgeResp(IN p_sMode VARCHAR(10), IN p_nId INT, IN p_sReqId VARCHAR(50),
    IN p_sBrokerOrderNo VARCHAR(50), IN p_sResId VARCHAR(50), IN p_sResStatus VARCHAR(20), IN p_sResError VARCHAR(50),
    IN p_sResErrMsg VARCHAR(500), IN p_sIsinXml TEXT, IN p_sDepository VARCHAR(10))
BEGIN
    DECLARE v_nDetail INT DEFAULT 1;
    DECLARE v_sPath VARCHAR(50);
    UPDATE tbl_WAPledgeRequest SET
        BrokerOrderNo = IF(p_sMode = 'Add', p_sBrokerOrderNo, BrokerOrderNo),
        NSDLCDSLReferenceNo = IF(p_sMode = 'Add', p_sResId, NSDLCDSLReferenceNo),
        ConfirmationStatus = IF(p_sResStatus IN ('Success', '0'), 'Success', 'Failure'),
        ResError = p_sResError, ResErrMsg = p_sResErrMsg, Depository = IFNULL(p_sDepository, Depository),
        dResponseTime = NOW()
    WHERE ReqId = p_sReqId;
    WHILE v_nDetail <= IFNULL(ExtractValue(p_sIsinXml, 'count(/records/detail)'), 0) DO
        SET v_sPath = CONCAT('/records/detail[', v_nDetail, ']/@');
        UPDATE tbl_WAPledgeRequest SET
            ISINPSN = ExtractValue(p_sIsinXml, CONCAT(v_sPath, 'IsinPSN')),
            ISINStatus = ExtractValue(p_sIsinXml, CONCAT(v_sPath, 'IsinPSNStatus')),
            sStatus = ExtractValue(p_sIsinXml, CONCAT(v_sPath, 'ReqStatus')),
            nQty = NULLIF(ExtractValue(p_sIsinXml, CONCAT(v_sPath, 'Qty')), ''),
            ReferenceNo = ExtractValue(p_sIsinXml, CONCAT(v_sPath, 'TxnRefNo')),
            sRemarks = ExtractValue(p_sIsinXml, CONCAT(v_sPath, 'ErrorMsg'))
        WHERE ReqId = p_sReqId AND ISIN = ExtractValue(p_sIsinXml, CONCAT(v_sPath, 'ISIN'));
        SET v_nDetail = v_nDetail + 1;
    END WHILE;
    SELECT * FROM tbl_WAPledgeRequest WHERE ReqId = p_sReqId ORDER BY nId;
END //

DELIMITER ;
