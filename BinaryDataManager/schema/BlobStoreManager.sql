-- The blob-store manager table of the binary data manager. A record's own table refers to one of
-- its rows through a column named blobref_<binary column>.
CREATE TABLE IF NOT EXISTS konysyncBLOBSTOREMANAGER (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    tableName TEXT,
    columnName TEXT,
    state INTEGER,
    size INTEGER,
    localPath TEXT
);
