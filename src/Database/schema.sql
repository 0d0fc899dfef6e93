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

DELIMITER ;
