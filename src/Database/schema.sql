-- Tables of the plaza database (MariaDB, lower_case_table_names=1). Safe to load again.

-- The plaza (first result set of USP_Fastag_Configuration_Get). Paths are relative to Drive.
CREATE TABLE IF NOT EXISTS fastagplaza (
    PlazaID INT NOT NULL PRIMARY KEY,
    ProjectID INT NOT NULL,
    PlazaCode VARCHAR(20) NOT NULL,          -- the gateway's plaza id
    PlazaName VARCHAR(50) NOT NULL,
    ProjectName VARCHAR(50) NOT NULL,
    AgencyCode VARCHAR(20) NOT NULL,         -- first folder of the violation profiler path
    LaneImageUnprocessFilepath VARCHAR(200) NOT NULL,
    LaneImageProcessFilePath VARCHAR(200) NOT NULL,
    TranFilePath VARCHAR(200) NOT NULL,
    BlacklistFilepath VARCHAR(200) NOT NULL,
    DecryptBlacklistFilepath VARCHAR(200) NOT NULL,
    RallelorAPIPrivateKeyPath VARCHAR(200) NOT NULL,
    PrivateKeypath VARCHAR(200) NOT NULL,
    SSLCertificatePath VARCHAR(200) NOT NULL,
    SftpAddress VARCHAR(100) NOT NULL,
    PortNo INT NOT NULL,
    SftpUserName VARCHAR(50) NOT NULL,
    SftpPwd VARCHAR(100) NOT NULL,
    ClientID VARCHAR(100) NOT NULL DEFAULT '',
    ClientSecret VARCHAR(100) NOT NULL DEFAULT ''
);

-- Lanes of a plaza (one part each in the heartbeat).
CREATE TABLE IF NOT EXISTS fastaglane (
    PlazaID INT NOT NULL,
    LaneID INT NOT NULL,
    PRIMARY KEY (PlazaID, LaneID)
);

-- One row per gateway API (second result set of USP_Fastag_Configuration_Get).
CREATE TABLE IF NOT EXISTS fastagapi (
    APIID INT NOT NULL PRIMARY KEY,
    APIPath VARCHAR(200) NOT NULL,
    DefaultReqTime INT NOT NULL,
    Active TINYINT(1) NOT NULL,
    FastagReqFileID INT NOT NULL,
    OperationTime TIME NOT NULL DEFAULT '00:00:00'
);

-- Request documents by FastagReqFileID. {Name} marks are filled by the procedures,
-- $RequestNo / $TollRequestNo / $ProfilerImage / $ProfilerPath by the service.
-- LaneTemplate and Footer are used by the heartbeat only.
CREATE TABLE IF NOT EXISTS fastagrequesttemplate (
    FastagReqFileID INT NOT NULL PRIMARY KEY,
    Template TEXT NOT NULL,
    LaneTemplate TEXT NOT NULL DEFAULT '',
    Footer TEXT NOT NULL DEFAULT ''
);

-- Image folder names (TypeID 39) and the image format row (TypeID 40, DefaultValue).
CREATE TABLE IF NOT EXISTS mbelrototabletype (
    TypeID INT NOT NULL,
    MTTTID INT NOT NULL,
    ShortDesc VARCHAR(50) NOT NULL,
    DefaultValue VARCHAR(100) NOT NULL DEFAULT '',
    PRIMARY KEY (TypeID, MTTTID)
);

-- Filled by the lane system. PaymentType: 1 tag, 2 cash, 3 manual.
-- IsManualFastag 1: the vehicle number was keyed in, so tag details are asked by it.
CREATE TABLE IF NOT EXISTS lanetransactions (
    LaneTransactionNumber BIGINT NOT NULL PRIMARY KEY,
    PlazaID INT NOT NULL,
    LaneID INT NOT NULL,
    TransactionDateTime DATETIME NOT NULL,
    PaymentType TINYINT NOT NULL,
    IsManualFastag TINYINT NOT NULL DEFAULT 0,
    CARDID VARCHAR(24) NOT NULL DEFAULT '',
    TIDNo VARCHAR(32) NOT NULL DEFAULT '',
    VehicleNumber VARCHAR(20) NOT NULL DEFAULT '',
    TagClassID INT NOT NULL DEFAULT 0,
    Fare DECIMAL(10,2) NOT NULL DEFAULT 0,
    EntryPlazaID VARCHAR(20) NOT NULL DEFAULT '',   -- closed toll: entry plaza's gateway id
    EntryTime DATETIME NULL,                        -- closed toll: entry time
    FRIMAGENAME VARCHAR(100) NOT NULL DEFAULT '',
    REARVIMAGENAME VARCHAR(100) NOT NULL DEFAULT '',
    AVCTransactionNumber VARCHAR(50) NOT NULL DEFAULT ''
);

-- Upload queues: HTransactionNumber is the lane transaction number, Txnid the gateway's.
CREATE TABLE IF NOT EXISTS fasttagtransactionupload (
    HTransactionNumber BIGINT NOT NULL PRIMARY KEY,
    Txnid VARCHAR(32) NOT NULL UNIQUE,
    TransactionDetails TEXT NOT NULL,
    IsTagTfd TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS fastagcashtransactionupload (
    HTransactionNumber BIGINT NOT NULL PRIMARY KEY,
    Txnid VARCHAR(32) NOT NULL UNIQUE,
    TransactionDetails TEXT NOT NULL,
    IsTagTfd TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS fasttagmanualtransactionupload (
    HTransactionNumber BIGINT NOT NULL PRIMARY KEY,
    Txnid VARCHAR(32) NOT NULL UNIQUE,
    TransactionDetails TEXT NOT NULL,
    IsTagTfd TINYINT NOT NULL DEFAULT 0,
    RequestNumber VARCHAR(20) NULL,
    RequestTime DATETIME NULL
);

-- One row per uploaded tag transaction, then the check-transaction result.
CREATE TABLE IF NOT EXISTS fastagtollreconciliation (
    FastagTransactionNumber VARCHAR(32) NOT NULL PRIMARY KEY,   -- Txnid
    ProjectID INT NOT NULL,
    PlazaID INT NOT NULL,
    TollRequestNo VARCHAR(20) NOT NULL,
    LaneTransactionNumber BIGINT NOT NULL,
    TollZoneId VARCHAR(20) NOT NULL,
    TransactionDateTime DATETIME(3) NOT NULL,
    TagId VARCHAR(24) NOT NULL,
    TID VARCHAR(32) NOT NULL,
    RequestTime DATETIME(3) NOT NULL,
    RespCode VARCHAR(10) NULL,
    Result VARCHAR(20) NULL,
    FareType VARCHAR(20) NULL,
    TollFare DECIMAL(10,2) NULL,
    ErrCode VARCHAR(10) NULL,
    TClassID INT NULL,
    VRN VARCHAR(20) NULL,
    KEY (RequestTime)
);

-- Tag details received from the gateway.
CREATE TABLE IF NOT EXISTS fastagtagdeails (
    TAGID VARCHAR(24) NOT NULL PRIMARY KEY,
    TID VARCHAR(32) NOT NULL,
    REGNUMBER VARCHAR(20) NOT NULL,
    VEHICLECLASS VARCHAR(10) NOT NULL,
    TAGSTATUS VARCHAR(10) NOT NULL,
    EXCCODE VARCHAR(10) NOT NULL,
    COMVEHICLE VARCHAR(10) NOT NULL,
    KEY (REGNUMBER)
);

-- Issuer list.
CREATE TABLE IF NOT EXISTS fastagparticipant (
    issuerIin VARCHAR(20) NOT NULL PRIMARY KEY,
    name VARCHAR(100) NOT NULL,
    shortCode VARCHAR(20) NOT NULL,
    bankCode VARCHAR(20) NOT NULL,
    errCode VARCHAR(10) NOT NULL
);

-- Requests sent (usp_FasTag_RequestBlacklist_IU). FasTagRHID is the request number (msgId).
CREATE TABLE IF NOT EXISTS fastagrequest (
    FasTagRHID BIGINT NOT NULL PRIMARY KEY,
    PlazaID INT NOT NULL,
    FastagReqFileID INT NOT NULL,
    RequestTime DATETIME NOT NULL,
    IsAcknowledge TINYINT NOT NULL,
    MergeTime DATETIME NULL
);

-- Exception-list tags received for a request, stored by the program that takes the replies.
-- IsAdd: 1 add (every tag of a full list), 0 remove (differential list only).
CREATE TABLE IF NOT EXISTS fastagexceptiontag (
    FasTagRHID BIGINT NOT NULL,
    TagID VARCHAR(24) NOT NULL,
    ExcCode VARCHAR(4) NOT NULL,
    IsAdd TINYINT NOT NULL DEFAULT 1,
    PRIMARY KEY (FasTagRHID, TagID, ExcCode)
);

-- The plaza's exception list after merging (read by the lane system).
CREATE TABLE IF NOT EXISTS fastagblacklist (
    PlazaID INT NOT NULL,
    TagID VARCHAR(24) NOT NULL,
    ExcCode VARCHAR(4) NOT NULL,
    PRIMARY KEY (PlazaID, TagID, ExcCode)
);

-- Violations made from failed transactions, and their sending.
CREATE TABLE IF NOT EXISTS fastagviolation (
    LaneTransactionNumber BIGINT NOT NULL PRIMARY KEY,
    FastagTransactionNumber VARCHAR(32) NOT NULL UNIQUE,
    PlazaID INT NOT NULL,
    TransactionDetails TEXT NOT NULL,
    IsUpload TINYINT NOT NULL DEFAULT 0,
    TollRequestNo VARCHAR(20) NULL,
    ReqCode VARCHAR(100) NULL,
    ReqStatus TEXT NULL,
    RequestTime DATETIME NULL
);
