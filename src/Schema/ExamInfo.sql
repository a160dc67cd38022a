-- ExamInfo database schema, served by ExamInfoDAO (008_Presentation/src/Presentation/RALLAREN_Core_Utilities_DataAccess_DAO/ExamInfoDAO.cs).

CREATE TABLE IF NOT EXISTS TaskList (
    Id               INTEGER PRIMARY KEY AUTOINCREMENT,
    TaskId           TEXT    DEFAULT '',
    ManagerCenterId  TEXT    DEFAULT '',
    TaskName         TEXT    DEFAULT '',
    TaskPassword     TEXT    DEFAULT '',
    TaskPath         TEXT    DEFAULT '',
    TaskDate         TEXT    DEFAULT '',
    Type             INTEGER DEFAULT 0,
    VenueId          TEXT    DEFAULT '',
    VenueName        TEXT    DEFAULT '',
    ExamRoom         TEXT    DEFAULT '',
    PlanName         TEXT    DEFAULT '',
    ExamineeCount    INTEGER DEFAULT 0,
    ExamMachineCount INTEGER DEFAULT 0,
    PaperStatus      INTEGER DEFAULT 0,
    Status           INTEGER DEFAULT 1
);

CREATE TABLE IF NOT EXISTS Configuration (
    Key   TEXT PRIMARY KEY,
    Value TEXT DEFAULT ''
);

INSERT OR IGNORE INTO Configuration (Key, Value) VALUES ('TaskId', '');
INSERT OR IGNORE INTO Configuration (Key, Value) VALUES ('EmmServiceIP', '');
