-- Seed rows. REPLACE: loading again resets these rows to the values below and adds no duplicates.

REPLACE INTO fastagplaza (PlazaID, ProjectID, PlazaCode, PlazaName, ProjectName, AgencyCode,
    LaneImageUnprocessFilepath, LaneImageProcessFilePath, TranFilePath, BlacklistFilepath, DecryptBlacklistFilepath,
    RallelorAPIPrivateKeyPath, PrivateKeypath, SSLCertificatePath,
    SftpAddress, PortNo, SftpUserName, SftpPwd, ClientID, ClientSecret)
VALUES (1, 1, '536743', 'Plaza', 'Project', 'PLZA',
    'Images/Unprocess', 'Images/Process', 'Transactions', 'Blacklist', 'Blacklist/Decrypt',
    'Keys/plaza.pfx', 'Keys/plaza.pfx', 'Keys/ssl.crt',
    '127.0.0.1', 2222, 'plazasftp', 'plazasftp-pw', '', '');

REPLACE INTO fastaglane (PlazaID, LaneID) VALUES (1, 1), (1, 2), (1, 3), (1, 4);

-- DefaultReqTime: passes between requests (3 is the minute interval of the query exception
-- list, sent when minute % 5 = 2).
REPLACE INTO fastagapi (APIID, APIPath, DefaultReqTime, Active, FastagReqFileID, OperationTime) VALUES
    (1,  'http://127.0.0.1:18080/etc/ReqPay',                1, 1, 1,  '00:00:00'),
    (2,  'http://127.0.0.1:18080/etc/ReqGetException',       1, 1, 2,  '00:05:00'),
    (3,  'http://127.0.0.1:18080/etc/ReqQueryExceptionList', 5, 1, 3,  '00:00:00'),
    (4,  'http://127.0.0.1:18080/etc/ReqExemption',          1, 1, 4,  '00:00:00'),
    (5,  'http://127.0.0.1:18080/etc/ReqDiscount',           1, 1, 5,  '00:00:00'),
    (6,  'http://127.0.0.1:18080/etc/ReqSyncTime',           1, 1, 6,  '00:00:00'),
    (7,  'http://127.0.0.1:18080/etc/ReqViolation',          1, 1, 7,  '00:00:00'),
    (8,  'http://127.0.0.1:18080/etc/ReqTagDetails',         1, 1, 8,  '00:00:00'),
    (9,  'http://127.0.0.1:18080/etc/ReqChkTxn',             1, 1, 9,  '00:00:00'),
    (10, 'http://127.0.0.1:18080/etc/ReqHeartBeat',          1, 1, 10, '00:00:00'),
    (11, 'http://127.0.0.1:18080/etc/ReqCashPay',            1, 1, 11, '00:00:00'),
    (12, 'http://127.0.0.1:18080/etc/ReqListParticipant',    1, 1, 12, '00:00:00'),
    (13, 'http://127.0.0.1:18080/etc/ReqPayM',               1, 1, 13, '00:00:00'),
    (14, 'http://127.0.0.1:18080/etc/ReqTagDetails',         1, 1, 8,  '00:00:00');

REPLACE INTO mbelrototabletype (TypeID, MTTTID, ShortDesc, DefaultValue) VALUES
    (39, 1, 'LPICImage', ''),
    (39, 2, 'ICSImage', ''),
    (39, 4, 'Profiler', ''),
    (40, 1, 'ImageFormat', 'Image,jpg,.jpg');

-- Request templates, one per FastagReqFileID.
REPLACE INTO fastagrequesttemplate (FastagReqFileID, Template, LaneTemplate, Footer) VALUES
(1, '<etc:ReqPay xmlns:etc="http://npci.org/etc/schema/"><Head msgId="$TollRequestNo" orgId="PLZA" ts="{ts}" ver="1.0"/><Txn id="{Txnid}" note="" refId="" refUrl="" ts="{TxnTime}" type="DEBIT" orgTxnId="">{EntryTxn}</Txn><Plaza geoCode="" id="{PlazaCode}" name="{PlazaName}" subtype="State" type="Toll">{EntryPlaza}<Lane id="{LaneID}" direction="N" readerId="" Status="Open" Mode="Normal" laneType="Dedicated"/></Plaza><Vehicle TID="{TID}" tagId="{TagId}" wim="" staticweight=""><VehicleDetails><Detail name="AVC" value="VC{VehicleClass}"/><Detail name="REGNUMBER" value="{VehicleNumber}"/></VehicleDetails></Vehicle><Payment><Amount curr="INR" value="{Fare}" PriceMode="CUSTOM" PaymentMode="Tag"/></Payment></etc:ReqPay>', '', ''),
(2, '<etc:ReqGetException xmlns:etc="http://npci.org/etc/schema/"><Head msgId="$RequestNo" orgId="PLZA" ts="{ts}" ver="1.0"/><Txn id="$RequestNo" ts="{ts}" type="GetException"><ExceptionList excCode="01"/></Txn></etc:ReqGetException>', '', ''),
(3, '<etc:ReqQueryExceptionList xmlns:etc="http://npci.org/etc/schema/"><Head msgId="$RequestNo" orgId="PLZA" ts="{ts}" ver="1.0"/><Txn id="$RequestNo" ts="{ts}" type="Query"><ExcCodeList><ExcCode lastFetchTime="{LastFetchTime}" value="01"/></ExcCodeList></Txn></etc:ReqQueryExceptionList>', '', ''),
(4, '<etc:ReqExemption xmlns:etc="http://npci.org/etc/schema/"><Head msgId="$RequestNo" orgId="PLZA" ts="{ts}" ver="1.0"/><Txn id="$RequestNo" ts="{ts}" type="Exemption"><ExceptionList excCode="01"/></Txn></etc:ReqExemption>', '', ''),
(5, '<etc:ReqDiscount xmlns:etc="http://npci.org/etc/schema/"><Head msgId="$RequestNo" orgId="PLZA" ts="{ts}" ver="1.0"/><Txn id="$RequestNo" ts="{ts}" type="Discount"><ExceptionList excCode="01"/></Txn></etc:ReqDiscount>', '', ''),
(6, '<etc:ReqSyncTime xmlns:etc="http://npci.org/etc/schema/"><Head msgId="$RequestNo" orgId="PLZA" ts="{ts}" ver="1.0"/><Txn id="$RequestNo" ts="{ts}" type="SyncTime"/></etc:ReqSyncTime>', '', ''),
(7, '<etc:ReqViolation xmlns:etc="http://npci.org/etc/schema/"><Head msgId="$TollRequestNo" orgId="PLZA" ts="{ts}" ver="1.0"/><Txn id="{Txnid}" ts="{TxnTime}" type="Violation"><Plaza id="{PlazaCode}"><Lane id="{LaneID}"/></Plaza><Vehicle tagId="{TagId}" TID="{TID}" regNumber="{VehicleNumber}"/><Images frontImage="{FrontImage}" rearImage="{RearImage}" profilerImage="$ProfilerImage" profilerPath="$ProfilerPath"/></Txn></etc:ReqViolation>', '', ''),
(8, '<etc:ReqTagDetails xmlns:etc="http://npci.org/etc/schema/"><Head msgId="$RequestNo" orgId="PLZA" ts="{ts}" ver="1.0"/><Txn id="$RequestNo" ts="{ts}" type="FETCH"><Vehicle TID="" vehicleRegNo="{VehicleRegNo}" tagId="{TagId}"/></Txn></etc:ReqTagDetails>', '', ''),
(9, '<etc:ReqChkTxn xmlns:etc="http://npci.org/etc/schema/"><Head msgId="$RequestNo" orgId="PLZA" ts="{ts}" ver="1.0"/><Txn id="$RequestNo" note="" refId="" refUrl="" ts="{ts}" type="ChkTxn" orgTxnId=""><TxnStatusReqList><Status txnId="{Txnid}" txnDate="{TxnTime}" plazaId="{PlazaCode}" laneId="{LaneID}"/></TxnStatusReqList></Txn></etc:ReqChkTxn>', '', ''),
(10, '<etc:ReqHeartBeat xmlns:etc="http://npci.org/etc/schema/"><Head msgId="$RequestNo" orgId="PLZA" ts="{ts}" ver="1.0"/><Txn id="$RequestNo" ts="{ts}" type="Hbt"><Meta/><HbtMsg type="ALIVE" acquirerId="PLZA"/><Plaza geoCode="" id="{PlazaCode}" name="{PlazaName}" subtype="State" type="Toll">',
     '<Lane id="{LaneID}" direction="N" readerId="" Status="Open" Mode="Normal" laneType="Dedicated"/>',
     '</Plaza></Txn></etc:ReqHeartBeat>'),
(11, '<etc:ReqCashPay xmlns:etc="http://npci.org/etc/schema/"><Head msgId="$TollRequestNo" orgId="PLZA" ts="{ts}" ver="1.0"/><Txn id="{Txnid}" note="" refId="" refUrl="" ts="{TxnTime}" type="DEBIT" orgTxnId="">{EntryTxn}</Txn><Plaza geoCode="" id="{PlazaCode}" name="{PlazaName}" subtype="State" type="Toll">{EntryPlaza}<Lane id="{LaneID}" direction="N" readerId="" Status="Open" Mode="Normal" laneType="Dedicated"/></Plaza><Vehicle TID="{TID}" tagId="{TagId}" wim="" staticweight=""><VehicleDetails><Detail name="AVC" value="VC{VehicleClass}"/><Detail name="REGNUMBER" value="{VehicleNumber}"/></VehicleDetails></Vehicle><Payment><Amount curr="INR" value="{Fare}" PriceMode="CUSTOM" PaymentMode="Cash"/></Payment></etc:ReqCashPay>', '', ''),
(12, '<etc:ReqListParticipant xmlns:etc="http://npci.org/etc/schema/"><Head msgId="$RequestNo" orgId="PLZA" ts="{ts}" ver="1.0"/><Txn id="$RequestNo" ts="{ts}" type="ListParticipant"/></etc:ReqListParticipant>', '', ''),
(13, '<etc:ReqPayM xmlns:etc="http://npci.org/etc/schema/"><Head msgId="$TollRequestNo" orgId="PLZA" ts="{ts}" ver="1.0"/><Txn id="{Txnid}" note="" refId="" refUrl="" ts="{TxnTime}" type="DEBIT" orgTxnId="">{EntryTxn}</Txn><Plaza geoCode="" id="{PlazaCode}" name="{PlazaName}" subtype="State" type="Toll">{EntryPlaza}<Lane id="{LaneID}" direction="N" readerId="" Status="Open" Mode="Normal" laneType="Dedicated"/></Plaza><Vehicle TID="{TID}" tagId="{TagId}" wim="" staticweight=""><VehicleDetails><Detail name="AVC" value="VC{VehicleClass}"/><Detail name="REGNUMBER" value="{VehicleNumber}"/></VehicleDetails></Vehicle><Payment><Amount curr="INR" value="{Fare}" PriceMode="CUSTOM" PaymentMode="Manual"/></Payment></etc:ReqPayM>', '', '');
