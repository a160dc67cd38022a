-- Resource (paper package) database schema, served by ResourceDAO (008_Presentation/src/Presentation/RALLAREN_Core_Utilities_DataAccess_DAO/ResourceDAO.cs).

CREATE TABLE IF NOT EXISTS PaperGroup (
    ID               INTEGER PRIMARY KEY AUTOINCREMENT,
    Code             TEXT     DEFAULT '',
    Name             TEXT     DEFAULT '',
    Password         TEXT     DEFAULT '',
    ResourcePassword TEXT     DEFAULT '',
    Status           INTEGER  DEFAULT 0,
    ActiveDeadTime   DATETIME DEFAULT CURRENT_TIMESTAMP,
    ActiveValidTime  DATETIME DEFAULT CURRENT_TIMESTAMP,
    DeadTime         DATETIME,
    ValidTime        DATETIME,
    LastPaperIndex   INTEGER  DEFAULT 0,
    Reserver1        INTEGER,
    Reserver2        TEXT     DEFAULT '',
    Reserver3        TEXT
);

CREATE TABLE IF NOT EXISTS PaperList (
    ID         INTEGER PRIMARY KEY AUTOINCREMENT,
    GroupID    INTEGER ,
    Code       TEXT     DEFAULT '',
    Name       TEXT     DEFAULT '',
    Value      TEXT     DEFAULT '',
    CreateTime DATETIME DEFAULT CURRENT_TIMESTAMP,
    Answer     TEXT     DEFAULT '',
    Memo       TEXT     DEFAULT '',
    Status     INTEGER  DEFAULT 0,
    Reserver1  TEXT,
    Reserver2  TEXT,
    Reserver3  BLOB
);

CREATE TABLE IF NOT EXISTS Resource (
    ID   TEXT PRIMARY KEY,
    Data BLOB
);

CREATE TABLE IF NOT EXISTS ResIndex (
    ID           INTEGER PRIMARY KEY AUTOINCREMENT,
    ResourceId   TEXT   ,
    ResourceName TEXT    DEFAULT '',
    Answer       TEXT    DEFAULT '',
    Duration     INTEGER DEFAULT 0,
    Password     TEXT    DEFAULT ''
);

CREATE TABLE IF NOT EXISTS Configuration (
    Key   TEXT PRIMARY KEY,
    Value TEXT DEFAULT ''
);
