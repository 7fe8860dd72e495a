-- Stored procedures the service calls (names and parameters as the C# spells them; it sends every
-- value as a string). Safe to load again.
-- Inside a procedure a bare name is the parameter: table columns are always written with their
-- table alias (r.Result is the column, Result the parameter).

-- Lane transactions with their gateway transaction id (plaza code, 3-digit lane, ddMMyyHHmmss) and
-- the pay document of their payment type (1 tag -> ReqPay, 2 cash -> ReqCashPay,
-- 3 manual -> ReqPayM); {EntryTxn} and {EntryPlaza} are left for the transfer procedures.
CREATE OR REPLACE VIEW vw_fastag_payrequest AS
SELECT l.LaneTransactionNumber, l.PaymentType, l.CARDID,
       CONCAT(p.PlazaCode, LPAD(l.LaneID, 3, '0'), DATE_FORMAT(l.TransactionDateTime, '%d%m%y%H%i%s')) AS Txnid,
       REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(t.Template,
           '{ts}', DATE_FORMAT(NOW(), '%Y-%m-%dT%H:%i:%s')),
           '{Txnid}', CONCAT(p.PlazaCode, LPAD(l.LaneID, 3, '0'), DATE_FORMAT(l.TransactionDateTime, '%d%m%y%H%i%s'))),
           '{TxnTime}', DATE_FORMAT(l.TransactionDateTime, '%Y-%m-%dT%H:%i:%s')),
           '{PlazaCode}', p.PlazaCode),
           '{PlazaName}', p.PlazaName),
           '{LaneID}', l.LaneID),
           '{TID}', l.TIDNo),
           '{TagId}', l.CARDID),
           '{VehicleClass}', l.TagClassID),
           '{VehicleNumber}', l.VehicleNumber),
           '{Fare}', l.Fare) AS Document,
       CONCAT('<EntryTxn id="" tsRead="', IFNULL(DATE_FORMAT(l.EntryTime, '%Y-%m-%dT%H:%i:%s'), ''),
              '" ts="', IFNULL(DATE_FORMAT(l.EntryTime, '%Y-%m-%dT%H:%i:%s'), ''), '" type="DEBIT"/>') AS EntryTxn,
       CONCAT('<EntryPlaza id="', l.EntryPlazaID, '"/>') AS EntryPlaza
FROM lanetransactions l
JOIN fastagplaza p ON p.PlazaID = l.PlazaID
JOIN fastagrequesttemplate t ON t.FastagReqFileID = CASE l.PaymentType WHEN 1 THEN 1 WHEN 2 THEN 11 ELSE 13 END;

DELIMITER //

DROP PROCEDURE IF EXISTS USP_Fastag_Configuration_Get //
CREATE PROCEDURE USP_Fastag_Configuration_Get()
BEGIN
    SELECT p.* FROM fastagplaza p ORDER BY p.PlazaID;
    SELECT a.APIID, a.APIPath, a.DefaultReqTime, a.Active, a.FastagReqFileID,
           TIME_FORMAT(a.OperationTime, '%H:%i:%s') AS OperationTime
    FROM fastagapi a ORDER BY a.APIID;
    SELECT m.DefaultValue FROM mbelrototabletype m WHERE m.TypeID = 40 AND m.MTTTID = 1;
END //

-- Transfers: lane transactions not yet queued go into the upload table of their payment type
-- (IsTagTfd 0); tag and manual ones once their tag is known (CARDID filled, e.g. by the
-- tag-details job). The closed-toll _SI_IU variants also carry the entry plaza and time.
-- TransactionNo is not used. Each returns one row: the number of rows queued.
DROP PROCEDURE IF EXISTS fastag_Transfer //
CREATE PROCEDURE fastag_Transfer(IN vPaymentType INT, IN vClosed INT)
BEGIN
    IF vPaymentType = 1 THEN
        INSERT IGNORE INTO fasttagtransactionupload (HTransactionNumber, Txnid, TransactionDetails)
        SELECT d.LaneTransactionNumber, d.Txnid,
               REPLACE(REPLACE(d.Document, '{EntryTxn}', IF(vClosed, d.EntryTxn, '')), '{EntryPlaza}', IF(vClosed, d.EntryPlaza, ''))
        FROM vw_fastag_payrequest d
        WHERE d.PaymentType = 1 AND d.CARDID <> ''
          AND NOT EXISTS (SELECT 1 FROM fasttagtransactionupload u WHERE u.HTransactionNumber = d.LaneTransactionNumber);
    ELSEIF vPaymentType = 2 THEN
        INSERT IGNORE INTO fastagcashtransactionupload (HTransactionNumber, Txnid, TransactionDetails)
        SELECT d.LaneTransactionNumber, d.Txnid,
               REPLACE(REPLACE(d.Document, '{EntryTxn}', IF(vClosed, d.EntryTxn, '')), '{EntryPlaza}', IF(vClosed, d.EntryPlaza, ''))
        FROM vw_fastag_payrequest d
        WHERE d.PaymentType = 2
          AND NOT EXISTS (SELECT 1 FROM fastagcashtransactionupload u WHERE u.HTransactionNumber = d.LaneTransactionNumber);
    ELSE
        INSERT IGNORE INTO fasttagmanualtransactionupload (HTransactionNumber, Txnid, TransactionDetails)
        SELECT d.LaneTransactionNumber, d.Txnid,
               REPLACE(REPLACE(d.Document, '{EntryTxn}', IF(vClosed, d.EntryTxn, '')), '{EntryPlaza}', IF(vClosed, d.EntryPlaza, ''))
        FROM vw_fastag_payrequest d
        WHERE d.PaymentType = 3 AND d.CARDID <> ''
          AND NOT EXISTS (SELECT 1 FROM fasttagmanualtransactionupload u WHERE u.HTransactionNumber = d.LaneTransactionNumber);
    END IF;
    SELECT ROW_COUNT() AS Transferred;
END //

DROP PROCEDURE IF EXISTS USP_Fastag_DataTransfer_IU //
CREATE PROCEDURE USP_Fastag_DataTransfer_IU(IN TransactionNo VARCHAR(20)) CALL fastag_Transfer(1, 0) //
DROP PROCEDURE IF EXISTS USP_Fastag_DataTransfer_SI_IU //
CREATE PROCEDURE USP_Fastag_DataTransfer_SI_IU(IN TransactionNo VARCHAR(20)) CALL fastag_Transfer(1, 1) //
DROP PROCEDURE IF EXISTS USP_Fastag_CashDataTransfer_IU //
CREATE PROCEDURE USP_Fastag_CashDataTransfer_IU(IN TransactionNo VARCHAR(20)) CALL fastag_Transfer(2, 0) //
DROP PROCEDURE IF EXISTS USP_Fastag_CashDataTransfer_SI_IU //
CREATE PROCEDURE USP_Fastag_CashDataTransfer_SI_IU(IN TransactionNo VARCHAR(20)) CALL fastag_Transfer(2, 1) //
DROP PROCEDURE IF EXISTS USP_Fastag_MCashDataTransfer_IU //
CREATE PROCEDURE USP_Fastag_MCashDataTransfer_IU(IN TransactionNo VARCHAR(20)) CALL fastag_Transfer(3, 0) //
DROP PROCEDURE IF EXISTS USP_Fastag_MCashDataTransfer_SI_IU //
CREATE PROCEDURE USP_Fastag_MCashDataTransfer_SI_IU(IN TransactionNo VARCHAR(20)) CALL fastag_Transfer(3, 1) //

-- Upload queues. 1: pending rows; 2: mark CCHTRANSACTIONID (the lane number) with IsUpload;
-- 4 (tag queue only): lane tag transactions whose tag details are wanted.
DROP PROCEDURE IF EXISTS USP_Fastag_ApiTransaction_Get //
CREATE PROCEDURE USP_Fastag_ApiTransaction_Get(IN PlazaID VARCHAR(20), IN TollRequestNo VARCHAR(20),
    IN CCHTRANSACTIONID VARCHAR(50), IN IsUpload VARCHAR(5), IN OperationType VARCHAR(5))
BEGIN
    IF OperationType = '1' THEN
        SELECT u.TransactionDetails, u.HTransactionNumber AS CCHTRANSACTIONID, p.ProjectID, l.PlazaID AS PLAZAID,
               u.Txnid, p.PlazaCode, l.TransactionDateTime AS Txnts, l.CARDID AS VehicleTagID, l.TIDNo AS VehicleTID
        FROM fasttagtransactionupload u
        JOIN lanetransactions l ON l.LaneTransactionNumber = u.HTransactionNumber
        JOIN fastagplaza p ON p.PlazaID = l.PlazaID
        WHERE u.IsTagTfd = 0 AND l.PlazaID = PlazaID
        ORDER BY u.HTransactionNumber;
    ELSEIF OperationType = '2' THEN
        UPDATE fasttagtransactionupload u SET u.IsTagTfd = IsUpload WHERE u.HTransactionNumber = CCHTRANSACTIONID;
    ELSEIF OperationType = '4' THEN
        -- tag and manual transactions still without TID or class, asked by the vehicle number
        -- when it was keyed in (IsManualFastag 1), else by the tag id
        SELECT l.IsManualFastag, l.VehicleNumber, l.CARDID, l.LaneTransactionNumber
        FROM lanetransactions l
        WHERE l.PlazaID = PlazaID AND l.PaymentType IN (1, 3) AND (l.TIDNo = '' OR l.TagClassID = 0)
          AND IF(l.IsManualFastag = 1, l.VehicleNumber, l.CARDID) <> ''
        ORDER BY l.LaneTransactionNumber;
    END IF;
END //

DROP PROCEDURE IF EXISTS USP_Fastag_CashApiTransaction_Get //
CREATE PROCEDURE USP_Fastag_CashApiTransaction_Get(IN PlazaID VARCHAR(20), IN TollRequestNo VARCHAR(20),
    IN CCHTRANSACTIONID VARCHAR(50), IN IsUpload VARCHAR(5), IN OperationType VARCHAR(5))
BEGIN
    IF OperationType = '1' THEN
        SELECT u.TransactionDetails, u.HTransactionNumber AS CCHTRANSACTIONID, p.ProjectID, l.PlazaID AS PLAZAID,
               u.Txnid, p.PlazaCode, l.TransactionDateTime AS Txnts, l.CARDID AS VehicleTagID, l.TIDNo AS VehicleTID
        FROM fastagcashtransactionupload u
        JOIN lanetransactions l ON l.LaneTransactionNumber = u.HTransactionNumber
        JOIN fastagplaza p ON p.PlazaID = l.PlazaID
        WHERE u.IsTagTfd = 0 AND l.PlazaID = PlazaID
        ORDER BY u.HTransactionNumber;
    ELSEIF OperationType = '2' THEN
        UPDATE fastagcashtransactionupload u SET u.IsTagTfd = IsUpload WHERE u.HTransactionNumber = CCHTRANSACTIONID;
    END IF;
END //

DROP PROCEDURE IF EXISTS USP_Fastag_MCashApiTransaction_Get //
CREATE PROCEDURE USP_Fastag_MCashApiTransaction_Get(IN PlazaID VARCHAR(20), IN TollRequestNo VARCHAR(20),
    IN CCHTRANSACTIONID VARCHAR(50), IN IsUpload VARCHAR(5), IN OperationType VARCHAR(5))
BEGIN
    IF OperationType = '1' THEN
        SELECT u.TransactionDetails, u.HTransactionNumber AS CCHTRANSACTIONID, p.ProjectID, l.PlazaID AS PLAZAID,
               u.Txnid, p.PlazaCode, l.TransactionDateTime AS Txnts, l.CARDID AS VehicleTagID, l.TIDNo AS VehicleTID
        FROM fasttagmanualtransactionupload u
        JOIN lanetransactions l ON l.LaneTransactionNumber = u.HTransactionNumber
        JOIN fastagplaza p ON p.PlazaID = l.PlazaID
        WHERE u.IsTagTfd = 0 AND l.PlazaID = PlazaID
        ORDER BY u.HTransactionNumber;
    ELSEIF OperationType = '2' THEN
        UPDATE fasttagmanualtransactionupload u
        SET u.IsTagTfd = IsUpload, u.RequestNumber = TollRequestNo, u.RequestTime = NOW()
        WHERE u.HTransactionNumber = CCHTRANSACTIONID;
    END IF;
END //

-- Check-transaction result onto the reconciliation row (CCHTRANSACTIONID is the Txnid).
DROP PROCEDURE IF EXISTS usp_Fastag_RespChkTransactionUpdate_IU //
CREATE PROCEDURE usp_Fastag_RespChkTransactionUpdate_IU(IN CCHTRANSACTIONID VARCHAR(50), IN TollZoneId VARCHAR(20),
    IN RespCode VARCHAR(10), IN Result VARCHAR(20), IN FareType VARCHAR(20), IN TollFare VARCHAR(20),
    IN ErrCode VARCHAR(10), IN TClassID VARCHAR(10), IN VRN VARCHAR(20), IN OperationType VARCHAR(5))
BEGIN
    IF OperationType = '2' THEN
        UPDATE fastagtollreconciliation r
        SET r.TollZoneId = IFNULL(TollZoneId, r.TollZoneId), r.RespCode = RespCode, r.Result = Result,
            r.FareType = FareType, r.TollFare = NULLIF(TollFare, ''), r.ErrCode = ErrCode,
            r.TClassID = NULLIF(TClassID, ''), r.VRN = VRN
        WHERE r.FastagTransactionNumber = CCHTRANSACTIONID;
    END IF;
END //

-- 1: the request document of type FastagReq_FileID ($RequestNo left for the caller).
--    9 (check transaction): CCHTRANSACTIONID is the Txnid, found in the tag upload queue.
--    8 (tag details): CCHTRANSACTIONID is a tag id (24 hex characters) or a vehicle number.
--    10 (heartbeat): header and footer, then a second set with one part per lane.
-- 2: exception-list requests whose tags were received and not merged yet
--    (excCode 1 INIT from the exception-list request, 2 DIFF from the query-exception-list one).
DROP PROCEDURE IF EXISTS usp_FasTag_RequestBlacklist_Get //
CREATE PROCEDURE usp_FasTag_RequestBlacklist_Get(IN ProjectID VARCHAR(20), IN PlazaID VARCHAR(20),
    IN FastagReq_FileID VARCHAR(10), IN CCHTRANSACTIONID VARCHAR(50), IN OperationType VARCHAR(5))
BEGIN
    DECLARE vTs VARCHAR(19) DEFAULT DATE_FORMAT(NOW(), '%Y-%m-%dT%H:%i:%s');
    DECLARE vIsTag INT DEFAULT CCHTRANSACTIONID REGEXP '^[0-9A-Fa-f]{24}$';
    DECLARE vLast VARCHAR(19);

    IF OperationType = '1' AND FastagReq_FileID = '10' THEN
        SELECT REPLACE(REPLACE(REPLACE(t.Template, '{ts}', vTs), '{PlazaCode}', p.PlazaCode), '{PlazaName}', p.PlazaName) AS Header,
               t.Footer
        FROM fastagrequesttemplate t JOIN fastagplaza p ON p.PlazaID = PlazaID
        WHERE t.FastagReqFileID = FastagReq_FileID;
        SELECT REPLACE(t.LaneTemplate, '{LaneID}', l.LaneID) AS Lane
        FROM fastagrequesttemplate t JOIN fastaglane l ON l.PlazaID = PlazaID
        WHERE t.FastagReqFileID = FastagReq_FileID
        ORDER BY l.LaneID;
    ELSEIF OperationType = '1' AND FastagReq_FileID = '9' THEN
        SELECT REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(t.Template, '{ts}', vTs), '{Txnid}', u.Txnid),
                   '{TxnTime}', DATE_FORMAT(l.TransactionDateTime, '%Y-%m-%dT%H:%i:%s')),
                   '{PlazaCode}', p.PlazaCode), '{LaneID}', l.LaneID) AS RequestData
        FROM fastagrequesttemplate t
        JOIN fasttagtransactionupload u ON u.Txnid = CCHTRANSACTIONID
        JOIN lanetransactions l ON l.LaneTransactionNumber = u.HTransactionNumber
        JOIN fastagplaza p ON p.PlazaID = l.PlazaID
        WHERE t.FastagReqFileID = FastagReq_FileID;
    ELSEIF OperationType = '1' THEN
        -- lastFetchTime of the query exception list: the last exception-list request sent
        SELECT IFNULL(DATE_FORMAT(MAX(r.RequestTime), '%Y-%m-%dT%H:%i:%s'), vTs) INTO vLast
        FROM fastagrequest r WHERE r.PlazaID = PlazaID AND r.FastagReqFileID IN (2, 3);
        SELECT REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(t.Template, '{ts}', vTs),
                   '{PlazaCode}', p.PlazaCode), '{PlazaName}', p.PlazaName),
                   '{TagId}', IF(vIsTag, CCHTRANSACTIONID, '')),
                   '{VehicleRegNo}', IF(vIsTag, '', CCHTRANSACTIONID)),
                   '{LastFetchTime}', vLast) AS RequestData
        FROM fastagrequesttemplate t JOIN fastagplaza p ON p.PlazaID = PlazaID
        WHERE t.FastagReqFileID = FastagReq_FileID;
    ELSEIF OperationType = '2' THEN
        SELECT r.FasTagRHID, IF(r.FastagReqFileID = 2, 1, 2) AS excCode, IF(r.FastagReqFileID = 2, 'INIT', 'DIFF') AS excDesc
        FROM fastagrequest r
        WHERE r.PlazaID = PlazaID AND r.FastagReqFileID IN (2, 3) AND r.MergeTime IS NULL
          AND EXISTS (SELECT 1 FROM fastagexceptiontag e WHERE e.FasTagRHID = r.FasTagRHID)
        ORDER BY r.FasTagRHID;
    END IF;
END //

-- Records one request sent (FasTagRHID = TollRequestNo, the msgId) and returns it.
DROP PROCEDURE IF EXISTS usp_FasTag_RequestBlacklist_IU //
CREATE PROCEDURE usp_FasTag_RequestBlacklist_IU(IN ProjectID VARCHAR(20), IN PlazaID VARCHAR(20),
    IN TollRequestNo VARCHAR(20), IN RequestTime VARCHAR(30), IN FastagReqFileID VARCHAR(10),
    IN IsAcknowledge VARCHAR(5), IN OperationType VARCHAR(5))
BEGIN
    INSERT IGNORE INTO fastagrequest (FasTagRHID, PlazaID, FastagReqFileID, RequestTime, IsAcknowledge)
    VALUES (TollRequestNo, PlazaID, FastagReqFileID, RequestTime, IsAcknowledge);
    SELECT r.FasTagRHID FROM fastagrequest r WHERE r.FasTagRHID = TollRequestNo;
END //

-- Merge of the tags received for request TollRequestNo (a FasTagRHID) into its plaza's list.
-- 1 (INIT): the list becomes the received tags; 2 (DIFF): received removals and additions;
-- 3: stamp the merge time. FastagReqFileID is not used.
DROP PROCEDURE IF EXISTS usp_FasTag_MergeBlacklist_IU //
CREATE PROCEDURE usp_FasTag_MergeBlacklist_IU(IN TollRequestNo VARCHAR(20), IN FastagReqFileID VARCHAR(10),
    IN OperationType VARCHAR(5))
BEGIN
    IF OperationType IN ('1', '2') THEN
        START TRANSACTION;
        IF OperationType = '1' THEN
            DELETE b FROM fastagblacklist b JOIN fastagrequest r ON r.PlazaID = b.PlazaID
            WHERE r.FasTagRHID = TollRequestNo;
        ELSE
            DELETE b FROM fastagblacklist b
            JOIN fastagrequest r ON r.PlazaID = b.PlazaID
            JOIN fastagexceptiontag e ON e.FasTagRHID = r.FasTagRHID AND e.TagID = b.TagID AND e.ExcCode = b.ExcCode
            WHERE r.FasTagRHID = TollRequestNo AND e.IsAdd = 0;
        END IF;
        INSERT IGNORE INTO fastagblacklist (PlazaID, TagID, ExcCode)
        SELECT r.PlazaID, e.TagID, e.ExcCode
        FROM fastagexceptiontag e JOIN fastagrequest r ON r.FasTagRHID = e.FasTagRHID
        WHERE e.FasTagRHID = TollRequestNo AND e.IsAdd = 1;
        COMMIT;
    ELSEIF OperationType = '3' THEN
        UPDATE fastagrequest r SET r.MergeTime = NOW() WHERE r.FasTagRHID = TollRequestNo;
    END IF;
END //

DROP PROCEDURE IF EXISTS usp_Fastag_TagDetails_IU //
CREATE PROCEDURE usp_Fastag_TagDetails_IU(IN TAGID VARCHAR(24), IN TID VARCHAR(32), IN REGNUMBER VARCHAR(20),
    IN VEHICLECLASS VARCHAR(10), IN TAGSTATUS VARCHAR(10), IN EXCCODE VARCHAR(10), IN COMVEHICLE VARCHAR(10))
BEGIN
    REPLACE INTO fastagtagdeails (TAGID, TID, REGNUMBER, VEHICLECLASS, TAGSTATUS, EXCCODE, COMVEHICLE)
    VALUES (TAGID, TID, REGNUMBER, VEHICLECLASS, TAGSTATUS, EXCCODE, COMVEHICLE);
END //

DROP PROCEDURE IF EXISTS usp_Fastag_ListParticipant_IU //
CREATE PROCEDURE usp_Fastag_ListParticipant_IU(IN name VARCHAR(100), IN issuerIin VARCHAR(20),
    IN shortCode VARCHAR(20), IN bankCode VARCHAR(20), IN errCode VARCHAR(10))
BEGIN
    REPLACE INTO fastagparticipant (issuerIin, name, shortCode, bankCode, errCode)
    VALUES (issuerIin, name, shortCode, bankCode, errCode);
END //

-- 1: transactions the gateway reported failed that are not violations yet;
-- 2: the violation for CCHTRANSACTIONID (a FastagTransactionNumber), first cell 'done' when made.
DROP PROCEDURE IF EXISTS usp_Fastag_GenerateValidation //
CREATE PROCEDURE usp_Fastag_GenerateValidation(IN CCHTRANSACTIONID VARCHAR(50), IN OperationType VARCHAR(5))
BEGIN
    IF OperationType = '1' THEN
        SELECT r.FastagTransactionNumber
        FROM fastagtollreconciliation r
        WHERE r.Result = 'FAILURE'
          AND NOT EXISTS (SELECT 1 FROM fastagviolation v WHERE v.FastagTransactionNumber = r.FastagTransactionNumber)
        ORDER BY r.RequestTime;
    ELSEIF OperationType = '2' THEN
        INSERT IGNORE INTO fastagviolation (LaneTransactionNumber, FastagTransactionNumber, PlazaID, TransactionDetails)
        SELECT l.LaneTransactionNumber, r.FastagTransactionNumber, l.PlazaID,
               REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(t.Template,
                   '{ts}', DATE_FORMAT(NOW(), '%Y-%m-%dT%H:%i:%s')),
                   '{Txnid}', r.FastagTransactionNumber),
                   '{TxnTime}', DATE_FORMAT(l.TransactionDateTime, '%Y-%m-%dT%H:%i:%s')),
                   '{PlazaCode}', p.PlazaCode),
                   '{LaneID}', l.LaneID),
                   '{TagId}', l.CARDID),
                   '{TID}', l.TIDNo),
                   '{VehicleNumber}', l.VehicleNumber),
                   '{FrontImage}', l.FRIMAGENAME),
                   '{RearImage}', l.REARVIMAGENAME)
        FROM fastagtollreconciliation r
        JOIN lanetransactions l ON l.LaneTransactionNumber = r.LaneTransactionNumber
        JOIN fastagplaza p ON p.PlazaID = l.PlazaID
        JOIN fastagrequesttemplate t ON t.FastagReqFileID = 7
        WHERE r.FastagTransactionNumber = CCHTRANSACTIONID AND r.Result = 'FAILURE';
        SELECT IF(ROW_COUNT() > 0, 'done', 'not made') AS Result;
    END IF;
END //

-- 1: violations not sent yet; 2: mark _LaneTransactionNumber sent with the request number,
-- code and status.
DROP PROCEDURE IF EXISTS usp_Fastag_ViolationRequest_Get //
CREATE PROCEDURE usp_Fastag_ViolationRequest_Get(IN _PlazaID VARCHAR(20), IN TollRequestNo VARCHAR(20),
    IN _LaneTransactionNumber VARCHAR(50), IN IsUpload VARCHAR(5), IN ReqCode VARCHAR(100), IN ReqStatus TEXT,
    IN OperationType VARCHAR(5))
BEGIN
    IF OperationType = '1' THEN
        SELECT l.TransactionDateTime AS Txnts, l.LaneID AS LANEID, l.FRIMAGENAME, l.REARVIMAGENAME,
               l.AVCTransactionNumber, v.LaneTransactionNumber AS CCHTRANSACTIONID, v.TransactionDetails, p.AgencyCode
        FROM fastagviolation v
        JOIN lanetransactions l ON l.LaneTransactionNumber = v.LaneTransactionNumber
        JOIN fastagplaza p ON p.PlazaID = v.PlazaID
        WHERE v.PlazaID = _PlazaID AND v.IsUpload = 0
        ORDER BY v.LaneTransactionNumber;
    ELSEIF OperationType = '2' THEN
        UPDATE fastagviolation v
        SET v.IsUpload = IsUpload, v.TollRequestNo = TollRequestNo, v.ReqCode = ReqCode, v.ReqStatus = ReqStatus,
            v.RequestTime = NOW()
        WHERE v.LaneTransactionNumber = _LaneTransactionNumber;
    END IF;
END //

DELIMITER ;
