-- Locale resource database schema, served by RALLAREN.Core.Utilities.Locales.Resource (003_RALLARENCoreUtilitiesLocales/src/RALLAREN/RALLAREN.Core.Utilities.Locales/Resource.cs).

CREATE TABLE IF NOT EXISTS StringTable (
    ResKey      TEXT PRIMARY KEY,
    ComponentId TEXT,
    Value       TEXT
);

CREATE TABLE IF NOT EXISTS ObjectTable (
    ResKey      TEXT PRIMARY KEY,
    ComponentId TEXT,
    Value       BLOB
);
