-- Task (exam room task) database schema, served by TaskDAO (008_Presentation/src/RALLAREN.Core.Utilities.DataAccess/TaskDAO.cs).

CREATE TABLE IF NOT EXISTS Examinees (
    ID               INTEGER PRIMARY KEY AUTOINCREMENT,
    ExamineeId       TEXT    DEFAULT '',
    ExamineeName     TEXT    DEFAULT '',
    CardId           TEXT    DEFAULT '',
    BatchNum         INTEGER DEFAULT 0,
    Enabled          INTEGER DEFAULT 1,
    Activated        INTEGER DEFAULT 1,
    ExamState        INTEGER DEFAULT 0,
    FlowState        INTEGER DEFAULT 0,
    ResultFlag       INTEGER DEFAULT 0,
    FlagMessage      TEXT    DEFAULT '',
    Gender           INTEGER DEFAULT 0,
    Birthday         TEXT    DEFAULT '',
    LoginIP          TEXT    DEFAULT '',
    PaperCode        TEXT    DEFAULT '',
    Photograph       TEXT    DEFAULT '',
    Photo            TEXT,
    PhotoFea         TEXT,
    FingerFea        TEXT,
    SchoolName       TEXT    DEFAULT '',
    ClassName        TEXT    DEFAULT '',
    SeatCode         TEXT    DEFAULT '',
    ArrangedCode     TEXT    DEFAULT '',
    Origin           INTEGER DEFAULT 0,
    CRCCode          TEXT    DEFAULT '',
    ChangedBatch     INTEGER DEFAULT -1,
    SpeechLevel      INTEGER DEFAULT 0,
    CheckResult      INTEGER DEFAULT 0,
    PhotoCheckResult INTEGER DEFAULT 0,
    AudioCheckResult INTEGER DEFAULT 0,
    AuthStatus       INTEGER DEFAULT 0,
    Reserve1         TEXT    DEFAULT '',
    Reserve2         TEXT    DEFAULT '',
    Reserve3         TEXT    DEFAULT '',
    Reserve4         INTEGER
);

CREATE TABLE IF NOT EXISTS ExamBatch (
    ID           INTEGER PRIMARY KEY AUTOINCREMENT,
    BatchNum     INTEGER  DEFAULT 0,
    BatchName    TEXT     DEFAULT '',
    BatchCode    TEXT     DEFAULT '',
    BatchState   INTEGER  DEFAULT 0,
    BatchType    INTEGER  DEFAULT 0,
    BatchPeriod  INTEGER  DEFAULT 1,
    PaperGroupID TEXT     DEFAULT '',
    BeginTime    TEXT     DEFAULT '',
    EndTime      TEXT     DEFAULT '',
    CreateTime   DATETIME DEFAULT CURRENT_TIMESTAMP,
    Reserve1     TEXT     DEFAULT '',
    Reserve2     TEXT     DEFAULT '',
    Reserve3     TEXT     DEFAULT '',
    Reserve4     TEXT     DEFAULT ''
);

CREATE TABLE IF NOT EXISTS Configuration (
    Key   TEXT PRIMARY KEY,
    Value TEXT DEFAULT ''
);

CREATE TABLE IF NOT EXISTS LoginedSet (
    ID         INTEGER PRIMARY KEY AUTOINCREMENT,
    ExamineeId TEXT DEFAULT '',
    EcpId      TEXT DEFAULT '',
    EcpKey     TEXT DEFAULT ''
);

CREATE TABLE IF NOT EXISTS ExamBehavior (
    ID           INTEGER PRIMARY KEY AUTOINCREMENT,
    BehaviorTime DATETIME DEFAULT CURRENT_TIMESTAMP,
    BehaviorName TEXT     DEFAULT '',
    BehaviorMemo TEXT     DEFAULT ''
);

CREATE TABLE IF NOT EXISTS ClientBehavior (
    ID           INTEGER PRIMARY KEY AUTOINCREMENT,
    BehaviorTime DATETIME DEFAULT CURRENT_TIMESTAMP,
    BehaviorName TEXT     DEFAULT '',
    BehaviorMemo TEXT     DEFAULT ''
);

CREATE TABLE IF NOT EXISTS ExamineeScore (
    ID             INTEGER PRIMARY KEY AUTOINCREMENT,
    ExamineeId     TEXT    DEFAULT '',
    ExamBatch      INTEGER DEFAULT 0,
    QuestionId     TEXT    DEFAULT '',
    QuestionType   INTEGER DEFAULT 0,
    TotalScore     REAL,
    EvalResult     TEXT,
    EvalCode       INTEGER,
    ExamineeAnswer TEXT
);

CREATE TABLE IF NOT EXISTS ExamReport (
    ID                INTEGER PRIMARY KEY AUTOINCREMENT,
    ExamBatchNum      INTEGER DEFAULT 0,
    ExamRoomId        TEXT    DEFAULT '',
    ArrangedCount     INTEGER DEFAULT 0,
    ExamSucCount      INTEGER DEFAULT 0,
    NoExamCount       INTEGER DEFAULT 0,
    ReExamAbsentCount INTEGER DEFAULT 0,
    CheatCount        INTEGER DEFAULT 0,
    ExamFailedCount   INTEGER DEFAULT 0,
    StuInCount        INTEGER DEFAULT 0,
    StuOutCount       INTEGER DEFAULT 0,
    NoTestCount       INTEGER DEFAULT 0
);

CREATE TABLE IF NOT EXISTS CheckReport (
    ID          INTEGER PRIMARY KEY AUTOINCREMENT,
    EcpKey      TEXT     DEFAULT '',
    MachineType INTEGER  DEFAULT 0,
    ExamDog     INTEGER  DEFAULT 0,
    VersionInfo TEXT     DEFAULT '',
    ExamSeat    TEXT     DEFAULT '',
    CheckData   TEXT     DEFAULT '',
    CreateTime  DATETIME DEFAULT CURRENT_TIMESTAMP
);

INSERT OR IGNORE INTO Configuration (Key, Value) VALUES ('ExamBatchNum', '0');
INSERT OR IGNORE INTO Configuration (Key, Value) VALUES ('PaperGroupCode', '');
INSERT OR IGNORE INTO Configuration (Key, Value) VALUES ('TaskID', '');
INSERT OR IGNORE INTO Configuration (Key, Value) VALUES ('ExamRoom', '');
INSERT OR IGNORE INTO Configuration (Key, Value) VALUES ('ExamRoomId', '');
INSERT OR IGNORE INTO Configuration (Key, Value) VALUES ('VenueCode', '');
INSERT OR IGNORE INTO Configuration (Key, Value) VALUES ('ExamCategory', '0');
INSERT OR IGNORE INTO Configuration (Key, Value) VALUES ('LoginVerify', '1');
INSERT OR IGNORE INTO Configuration (Key, Value) VALUES ('BindSeatCode', '0');
INSERT OR IGNORE INTO Configuration (Key, Value) VALUES ('VerifyPattern', '2');
INSERT OR IGNORE INTO Configuration (Key, Value) VALUES ('PhotoCheckPassLine', '0.7');
