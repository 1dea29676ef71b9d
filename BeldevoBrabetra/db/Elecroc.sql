-- The Elecroc database: the tables the product reads and writes, their seed rows and the stored
-- procedures it calls. Column types follow the ElecrocBak copies that ProcessInfo creates (Jobs,
-- Process, Oper, RunInfo, Account); the rest follow the code that uses them. The LINQ to SQL
-- model of 006 (src/DB/Entities.cs, ElecrocDataContext.cs) maps these tables, columns and
-- procedure parameters under the same names and types. Batches are split at GO lines. scripts/start-sqlserver.sh loads it into a fresh database.

-- ---- jobs and their flow (006's ElecrocDataContext, 001's pages) ----
CREATE TABLE Jobs (
    JobID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    JobName nchar(32) NOT NULL,
    brdStatus int NOT NULL DEFAULT 0,
    CreateTime datetime NOT NULL DEFAULT GETDATE(),
    UserID int NOT NULL DEFAULT 0,
    Comment nvarchar(4000) NULL,
    Reserved int NOT NULL DEFAULT 0,
    JobBillNo nchar(32) NULL,
    ContractNo nchar(128) NULL,
    CustomName nchar(32) NULL,
    PlanFinishTime datetime NULL,
    Users nchar(256) NULL,
    Creator nchar(256) NULL,
    Status nchar(32) NULL DEFAULT '0',
    HFStatus tinyint NULL,
    HFFilter nchar(130) NULL,
    HFPriorty tinyint NULL
)
GO
CREATE TABLE Nodes (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    NodeID int NOT NULL,
    JobID int NOT NULL,
    Alias nvarchar(256) NULL,
    JtpID int NULL,
    NodeType int NOT NULL DEFAULT 0,
    BBox nvarchar(256) NULL,
    Status int NOT NULL DEFAULT 0,
    Tag xml NULL
)
GO
CREATE TABLE NodeChain (
    Parent int NOT NULL,
    Child int NOT NULL,
    PRIMARY KEY (Parent, Child)
)
GO
CREATE TABLE Resources (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name nvarchar(512) NULL,
    Type tinyint NOT NULL DEFAULT 0,
    JobID int NOT NULL,
    NodeID int NOT NULL,
    Inx int NOT NULL DEFAULT 0,
    Status int NOT NULL DEFAULT 0,
    LastUpdate datetime NULL,
    UpdateStamp bigint NULL,
    DisplayInfo nvarchar(max) NULL,
    Tag xml NULL
)
GO
CREATE TABLE Depends (
    Source int NOT NULL,
    Destination int NOT NULL,
    SourceStamp datetime NULL,
    PRIMARY KEY (Source, Destination)
)
GO
CREATE TABLE NodeResIn (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    NodeID int NOT NULL,
    ResID int NOT NULL,
    Inx int NOT NULL DEFAULT 0,
    ResStamp datetime NULL
)
GO
CREATE TABLE JTPs (
    JTPID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    JTPName nvarchar(256) NOT NULL,
    JTPType tinyint NOT NULL,
    JTPVersion nvarchar(64) NULL,
    MachineName nvarchar(256) NULL,
    WorkCLSID uniqueidentifier NOT NULL,
    SetUpCLSID uniqueidentifier NOT NULL DEFAULT '00000000-0000-0000-0000-000000000000',
    JTPStatus tinyint NOT NULL DEFAULT 0,
    ErrDes nvarchar(1024) NULL,
    XMLName nvarchar(256) NULL,
    XMLLoc nvarchar(512) NULL,
    UnitDes nvarchar(1024) NULL,
    Users nvarchar(1024) NULL,
    usebalance int NULL DEFAULT 0,
    BalanceID int NULL DEFAULT 0
)
GO
CREATE TABLE Process (
    ProcessID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    JobID int NOT NULL,
    SubmitTime datetime NOT NULL,
    EndTime datetime NULL,
    Priority tinyint NOT NULL,
    UpdatePrioTime datetime NOT NULL,
    OpsCount int NOT NULL DEFAULT 0,
    CancelTag tinyint NOT NULL DEFAULT 0,
    ErrorTag tinyint NOT NULL DEFAULT 0,
    FinishTag tinyint NOT NULL DEFAULT 0,
    Reserved int NOT NULL DEFAULT 0,
    FromWhich int NOT NULL DEFAULT 0,
    ParentProcID int NULL
)
GO
-- Oper's ID is its last column, as in the ElecrocBak copy, whose rows ProcessInfo's restore
-- copies in from Oper's field by field.
CREATE TABLE Oper (
    JobID int NOT NULL,
    ProcessID int NOT NULL,
    OperID int NOT NULL,
    JTPID int NOT NULL,
    SubmitTime datetime NOT NULL,
    Progress char(64) NULL,
    Status tinyint NOT NULL,
    Priority tinyint NOT NULL,
    UpdatePrioTime datetime NOT NULL,
    Reserved int NOT NULL DEFAULT 0,
    OverTime datetime NULL,
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY
)
GO
CREATE TABLE RunInfo (
    InfoID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    JobID int NOT NULL,
    ProcessID int NOT NULL,
    JTPID int NOT NULL,
    SubModule char(16) NULL,
    ReportTime datetime NOT NULL,
    Quality tinyint NOT NULL,
    Des nchar(256) NULL
)
GO
CREATE TABLE Store (
    StoreID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    JobID int NOT NULL,
    Path nvarchar(512) NULL,
    Name nvarchar(256) NULL,
    Creator nvarchar(256) NULL,
    CreateTime datetime NOT NULL,
    Description nvarchar(1024) NULL,
    [Index] tinyint NOT NULL DEFAULT 0
)
GO
CREATE TABLE StoreResource (
    StoreResourceID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    JobID int NOT NULL,
    StoreID int NOT NULL,
    ResID int NOT NULL,
    StoredUser nvarchar(256) NULL,
    StoredTime datetime NOT NULL,
    StoredCount smallint NOT NULL DEFAULT 0
)
GO

-- ---- users, roles, clients ----
CREATE TABLE Account (
    UserID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserName nchar(256) NOT NULL,
    UserPassword nchar(256) NOT NULL DEFAULT '',
    UserRole nchar(256) NOT NULL DEFAULT '',
    UserComment nchar(1024) NOT NULL DEFAULT '',
    UserCreateTime datetime NOT NULL DEFAULT GETDATE(),
    UsersLastModifyTime datetime NULL,
    UserOnline tinyint NOT NULL DEFAULT 0,
    UserPermission nchar(512) NULL
)
GO
CREATE TABLE Role (
    RoleID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoleName nvarchar(256) NOT NULL,
    RolePermission nvarchar(1024) NULL
)
GO
CREATE TABLE Client (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ip nvarchar(64) NULL,
    machinename nvarchar(256) NULL,
    guid nvarchar(64) NULL,
    logintime datetime NULL
)
GO

-- ---- resources of the pages: curves, spot colours, fonts, templates, ink saving ----
CREATE TABLE Curve (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CurveName nvarchar(256) NOT NULL,
    Creator nvarchar(256) NULL,
    TimeStemp nvarchar(64) NULL,
    DeviceName nvarchar(256) NULL,
    DeviceColorMode int NULL,
    CurveType int NULL,
    ResX int NULL,
    ResY int NULL,
    DotType nvarchar(64) NULL,
    ScreenFreq float NULL,
    Exposure float NULL,
    IgnoreRes int NULL,
    IgnoreDotType int NULL,
    IgnoreFreq int NULL,
    IgnoreExpos int NULL,
    SameValue int NULL
)
GO
CREATE TABLE SpecialColor (
    SpecialColorID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CatIndex int NULL,
    CatName nvarchar(256) NULL,
    SpecialColorName nvarchar(256) NOT NULL,
    Cyan float NULL,
    Magenta float NULL,
    Yellow float NULL,
    Black float NULL,
    Angle float NULL,
    isOutput bit NULL,
    replaceBy nvarchar(256) NULL
)
GO
-- The fonts the JTPs registered (WrapperFont.AddFont): font.aspx lists them as fonts, the model
-- as DBFont.
CREATE TABLE Fonts (
    FontID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    JTPID int NOT NULL,
    FontType nchar(32) NOT NULL DEFAULT '',
    FontName nvarchar(256) NOT NULL
)
GO
CREATE TABLE LackFonts (
    LackFont int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    LackFontName nvarchar(512) NOT NULL
)
GO
CREATE TABLE LackFontSetup (
    MaxNum int NOT NULL
)
GO
CREATE TABLE ImpTmpl (
    UserID int NULL,
    TemplateFileName nvarchar(256) NOT NULL,
    TemplateFileLocation nvarchar(512) NOT NULL,
    Comment nvarchar(1024) NULL,
    ThumbnailFileName nvarchar(256) NULL,
    ThumbnailFileLocation nvarchar(512) NULL,
    PageNumber int NULL,
    TemplateInfo nvarchar(max) NULL
)
GO
CREATE TABLE InkSaveReport (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ResID int NULL,
    SrcResID int NULL,
    ResName nvarchar(512) NULL,
    FileName nvarchar(512) NULL,
    OPTime datetime NULL,
    Ink_C float NULL, Ink_M float NULL, Ink_Y float NULL, Ink_K float NULL,
    NoInk_C float NULL, NoInk_M float NULL, NoInk_Y float NULL, NoInk_K float NULL
)
GO

-- ---- seed rows: the built-in administrator (UserID 1) and the three fixed roles (RoleID 1-3),
-- which the backup leaves out; the one setup row of the missing-font list ----
INSERT INTO Account (UserName, UserPassword, UserRole, UserComment, UserOnline, UserPermission)
VALUES (N'administrator', N'', N'administrators', N'', 0, N'')
GO
INSERT INTO Role (RoleName, RolePermission) VALUES (N'administrators', N'2,7')
INSERT INTO Role (RoleName, RolePermission) VALUES (N'operators', N'2,3')
INSERT INTO Role (RoleName, RolePermission) VALUES (N'users', N'2,1')
GO
INSERT INTO LackFontSetup (MaxNum) VALUES (100)
GO
-- Resource 1: the temporary feed-paper file, which ProcessInfo's submit sends as the ID 1 and
-- then asks by its name (ResNameExists).
INSERT INTO Resources (Name, Type, JobID, NodeID) VALUES (N'FeedPaper.tif.mcf', 0, 0, 0)
GO

-- ---- stored procedures ----

-- job.aspx, ProofManager, archive2: CreateJob 1,N'name',001,N'comment',N'billno',N'contractno',
-- N'customname','planfinishtime','userid',N'creator',1,0
CREATE PROCEDURE CreateJob
    @nJobType int, @JobName nchar(32), @nReserved int, @Comment nvarchar(4000), @JobBillNo nchar(32),
    @ContractNo nchar(128), @CustomName nchar(32), @PlanFinishTime datetime, @UserID int,
    @Creator nchar(256), @HFStatus tinyint, @brdStatus int
AS
BEGIN
    INSERT INTO Jobs (JobName, brdStatus, CreateTime, UserID, Comment, Reserved, JobBillNo, ContractNo,
        CustomName, PlanFinishTime, Users, Creator, Status, HFStatus)
    VALUES (@JobName, @brdStatus, GETDATE(), @UserID, @Comment, @nReserved, @JobBillNo, @ContractNo,
        @CustomName, @PlanFinishTime, N'', @Creator, N'0', @HFStatus)
    RETURN 0
END
GO

-- job.aspx (Dapper, @nJobID, @nResult OUTPUT) and WrapperJob.DelJob: removes a job and its rows.
CREATE PROCEDURE DelJobInfo @nJobID int, @nResult int OUTPUT
AS
BEGIN
    IF NOT EXISTS (SELECT JobID FROM Jobs WHERE JobID = @nJobID)
    BEGIN
        SET @nResult = 1
        RETURN 1
    END
    DELETE FROM RunInfo WHERE JobID = @nJobID
    DELETE FROM Oper WHERE JobID = @nJobID
    DELETE FROM Process WHERE JobID = @nJobID
    DELETE FROM Depends WHERE Source IN (SELECT ID FROM Resources WHERE JobID = @nJobID)
        OR Destination IN (SELECT ID FROM Resources WHERE JobID = @nJobID)
    DELETE FROM NodeResIn WHERE NodeID IN (SELECT ID FROM Nodes WHERE JobID = @nJobID)
    DELETE FROM Resources WHERE JobID = @nJobID
    DELETE FROM NodeChain WHERE Parent IN (SELECT ID FROM Nodes WHERE JobID = @nJobID)
        OR Child IN (SELECT ID FROM Nodes WHERE JobID = @nJobID)
    DELETE FROM Nodes WHERE JobID = @nJobID
    DELETE FROM StoreResource WHERE JobID = @nJobID
    DELETE FROM Store WHERE JobID = @nJobID
    DELETE FROM Jobs WHERE JobID = @nJobID
    SET @nResult = 0
    RETURN 0
END
GO

-- WrapperDB.ClearDB: removes the processes that finished more than @days days ago, with their
-- operations and run information; @procIDMax is the highest process ID removed (0 for none).
CREATE PROCEDURE ClearDB @days int, @procIDMax int OUTPUT, @nResult int OUTPUT
AS
BEGIN
    DECLARE @before datetime
    SET @before = DATEADD(day, -@days, GETDATE())
    SELECT @procIDMax = ISNULL(MAX(ProcessID), 0) FROM Process WHERE FinishTag <> 0 AND EndTime < @before
    DELETE FROM RunInfo WHERE ProcessID IN (SELECT ProcessID FROM Process WHERE FinishTag <> 0 AND EndTime < @before)
    DELETE FROM Oper WHERE ProcessID IN (SELECT ProcessID FROM Process WHERE FinishTag <> 0 AND EndTime < @before)
    DELETE FROM Process WHERE FinishTag <> 0 AND EndTime < @before
    SET @nResult = 0
    RETURN 0
END
GO

-- WrapperFont.AddFont / DelFont: @fonts lists fonts as [path/]type/name, separated by '|'.
CREATE PROCEDURE AddFont @JTPID int, @fonts nvarchar(max), @nResult int OUTPUT
AS
BEGIN
    DECLARE @rest nvarchar(max), @item nvarchar(1024), @type nvarchar(1024), @p int
    SET @rest = @fonts
    WHILE LEN(@rest) > 0
    BEGIN
        SET @p = CHARINDEX('|', @rest)
        IF @p = 0 SET @p = LEN(@rest) + 1
        SET @item = SUBSTRING(@rest, 1, @p - 1)
        SET @rest = SUBSTRING(@rest, @p + 1, LEN(@rest))
        SET @type = N''
        WHILE CHARINDEX('/', @item) > 0
        BEGIN
            SET @type = SUBSTRING(@item, 1, CHARINDEX('/', @item) - 1)
            SET @item = SUBSTRING(@item, CHARINDEX('/', @item) + 1, LEN(@item))
        END
        IF LEN(@item) > 0 AND NOT EXISTS (SELECT FontID FROM Fonts WHERE FontType = @type AND FontName = @item)
            INSERT INTO Fonts (JTPID, FontType, FontName) VALUES (@JTPID, @type, @item)
    END
    SET @nResult = 0
    RETURN 0
END
GO
CREATE PROCEDURE DelFont @JTPID int, @fonts nvarchar(max), @nResult int OUTPUT
AS
BEGIN
    DECLARE @rest nvarchar(max), @item nvarchar(1024), @type nvarchar(1024), @p int
    SET @rest = @fonts
    WHILE LEN(@rest) > 0
    BEGIN
        SET @p = CHARINDEX('|', @rest)
        IF @p = 0 SET @p = LEN(@rest) + 1
        SET @item = SUBSTRING(@rest, 1, @p - 1)
        SET @rest = SUBSTRING(@rest, @p + 1, LEN(@rest))
        SET @type = N''
        WHILE CHARINDEX('/', @item) > 0
        BEGIN
            SET @type = SUBSTRING(@item, 1, CHARINDEX('/', @item) - 1)
            SET @item = SUBSTRING(@item, CHARINDEX('/', @item) + 1, LEN(@item))
        END
        DELETE FROM Fonts WHERE JTPID = @JTPID AND FontType = @type AND FontName = @item
    END
    SET @nResult = 0
    RETURN 0
END
GO

-- WrapperFont.AddLackFont / ResetLackFont: the missing fonts, one row each, separated by '|'.
CREATE PROCEDURE AddLackFont @fonts nvarchar(max), @nResult int OUTPUT
AS
BEGIN
    DECLARE @rest nvarchar(max), @item nvarchar(1024), @p int
    SET @rest = @fonts
    WHILE LEN(@rest) > 0
    BEGIN
        SET @p = CHARINDEX('|', @rest)
        IF @p = 0 SET @p = LEN(@rest) + 1
        SET @item = SUBSTRING(@rest, 1, @p - 1)
        SET @rest = SUBSTRING(@rest, @p + 1, LEN(@rest))
        IF LEN(@item) > 0 AND NOT EXISTS (SELECT LackFont FROM LackFonts WHERE LackFontName = @item)
            INSERT INTO LackFonts (LackFontName) VALUES (@item)
    END
    SET @nResult = 0
    RETURN 0
END
GO
CREATE PROCEDURE ResetFont @nResult int OUTPUT
AS
BEGIN
    DELETE FROM LackFonts
    SET @nResult = 0
    RETURN 0
END
GO

-- WrapperJTP.ModifyExistJTPID: gives a JTP a new ID (its nodes, operations and fonts follow);
-- @nRst 0 when done, 1 when the old ID is missing or the new one is taken.
CREATE PROCEDURE ModifyExistJTPID @dwJTPID int, @dwNewJTPID int, @nRst int OUTPUT
AS
BEGIN
    IF NOT EXISTS (SELECT JTPID FROM JTPs WHERE JTPID = @dwJTPID) OR EXISTS (SELECT JTPID FROM JTPs WHERE JTPID = @dwNewJTPID)
    BEGIN
        SET @nRst = 1
        RETURN 1
    END
    SET IDENTITY_INSERT JTPs ON
    INSERT INTO JTPs (JTPID, JTPName, JTPType, JTPVersion, MachineName, WorkCLSID, SetUpCLSID, JTPStatus, ErrDes,
        XMLName, XMLLoc, UnitDes, Users, usebalance, BalanceID)
    SELECT @dwNewJTPID, JTPName, JTPType, JTPVersion, MachineName, WorkCLSID, SetUpCLSID, JTPStatus, ErrDes,
        XMLName, XMLLoc, UnitDes, Users, usebalance, BalanceID FROM JTPs WHERE JTPID = @dwJTPID
    SET IDENTITY_INSERT JTPs OFF
    UPDATE Nodes SET JtpID = @dwNewJTPID WHERE JtpID = @dwJTPID
    UPDATE Oper SET JTPID = @dwNewJTPID WHERE JTPID = @dwJTPID
    UPDATE Fonts SET JTPID = @dwNewJTPID WHERE JTPID = @dwJTPID
    DELETE FROM JTPs WHERE JTPID = @dwJTPID
    SET @nRst = 0
    RETURN 0
END
GO

-- WrapperOP.ReportOpInfo: one row of run information.
CREATE PROCEDURE ReportOpInfo @jobID int, @procID int, @JTPID int, @modName char(16), @severity tinyint, @info nchar(256)
AS
BEGIN
    INSERT INTO RunInfo (JobID, ProcessID, JTPID, SubModule, ReportTime, Quality, Des)
    VALUES (@jobID, @procID, @JTPID, @modName, GETDATE(), @severity, @info)
    RETURN 0
END
GO

-- WrapperOP.ReportPrg: an operation's progress; @opN is the count of operations updated.
CREATE PROCEDURE ReportPrg @procID int, @operID int, @JTPID int, @prg char(64), @opN int OUTPUT
AS
BEGIN
    UPDATE Oper SET Progress = @prg WHERE ProcessID = @procID AND OperID = @operID
    SET @opN = @@ROWCOUNT
    RETURN 0
END
GO

-- ---- the backup database ElecrocBak: ProcessInfo's restore makes its history tables (Jobs,
-- Process, Oper, RunInfo, Account) and copies them in; JTPProerty's listbakjtp reads its JTPs ----
IF NOT EXISTS (SELECT dbid FROM master..sysdatabases WHERE name = 'ElecrocBak') CREATE DATABASE ElecrocBak
GO
IF NOT EXISTS (SELECT id FROM ElecrocBak..sysobjects WHERE name = 'JTPs')
CREATE TABLE ElecrocBak..JTPs (
    JTPID int NOT NULL,
    JTPName nvarchar(256) NOT NULL,
    JTPType tinyint NOT NULL,
    JTPVersion nvarchar(64) NULL,
    MachineName nvarchar(256) NULL,
    WorkCLSID uniqueidentifier NOT NULL,
    SetUpCLSID uniqueidentifier NOT NULL,
    JTPStatus tinyint NOT NULL,
    ErrDes nvarchar(1024) NULL,
    XMLName nvarchar(256) NULL,
    XMLLoc nvarchar(512) NULL,
    UnitDes nvarchar(1024) NULL,
    Users nvarchar(1024) NULL,
    usebalance int NULL,
    BalanceID int NULL
)
GO
