-- ===== measurement file: <name>.idf.sqlite =====
CREATE TABLE metadata (key TEXT PRIMARY KEY, value TEXT);
CREATE TABLE measurement (
  measurement_id INTEGER PRIMARY KEY,
  start_time     TEXT,            -- 'yyyy-MM-dd HH:mm:ss' (DateTime.Parse of a string)
  end_time       TEXT,            -- NULL while running; non-NULL = finished
  mt             BLOB             -- opaque method blob (GetMtPackageSize/Data)
);
CREATE TABLE method (             -- key/value method parameters, v is always TEXT
  measurement_id INTEGER NOT NULL REFERENCES measurement(measurement_id),
  k              TEXT NOT NULL,
  v              TEXT NOT NULL DEFAULT '',
  PRIMARY KEY (measurement_id, k)
);
CREATE TABLE devicerecord (
  measurement_id INTEGER NOT NULL,
  k              TEXT NOT NULL,
  v              TEXT NOT NULL,
  PRIMARY KEY (measurement_id, k)
);
CREATE TABLE measurementpart (
  measurementpart_id INTEGER PRIMARY KEY,
  measurement_id     INTEGER NOT NULL REFERENCES measurement(measurement_id),
  cycle              INTEGER NOT NULL DEFAULT 1,
  level              INTEGER NOT NULL DEFAULT 1,   -- task number
  usercycle          INTEGER NOT NULL DEFAULT 1,   -- "charge cycle"
  tstep              REAL    NOT NULL DEFAULT 0,
  sequenceindex      INTEGER NOT NULL DEFAULT 0,
  sequencedepth      INTEGER NOT NULL DEFAULT 0,
  muxchannel         INTEGER NOT NULL DEFAULT 1,   -- DatabaseVersion >= 7 (RalvaBex: > 6)
  wexchannel         INTEGER NOT NULL DEFAULT 1,   -- DatabaseVersion >= 7
  measvalue          REAL    NOT NULL DEFAULT 0    -- DatabaseVersion >= 9
);
CREATE TABLE point (
  point_id           INTEGER PRIMARY KEY,           -- rowid alias: QueryBuilder filters on p.rowid
  measurementpart_id INTEGER NOT NULL REFERENCES measurementpart(measurementpart_id),
  t  REAL NOT NULL,
  x  REAL NOT NULL,
  y  REAL NOT NULL,
  z  REAL NOT NULL,
  q  REAL,                                           -- may be NULL (IFNULL'd / IsDBNull-checked)
  statusbyte INTEGER NOT NULL DEFAULT 0,             -- bit 0x20 Eovl, 0x04 Iovl, 0x10 Ext
  cr  INTEGER NOT NULL DEFAULT 4,                    -- current range index (guess: stored in point)
  bcr INTEGER NOT NULL DEFAULT 0                     -- retries/scanrate in bits >= 4 (guess)
);
-- point_expanded_status is read like a table with p.* columns plus decoded status;
-- modelled here as a VIEW (guess: the real files may hold a table/view of their own).
CREATE VIEW point_expanded_status AS
  SELECT point_id, measurementpart_id, t, x, y, z, q, cr, bcr,
         statusbyte AS flags,
         (statusbyte & 32) = 32 AS eovl,
         (statusbyte & 4)  = 4  AS iovl,
         (statusbyte & 16) = 16 AS ext
  FROM point;
CREATE TABLE pointfra (            -- one row per impedance (FRA) point; all read with GetDouble
  point_id INTEGER PRIMARY KEY REFERENCES point(point_id),
  f REAL NOT NULL DEFAULT 0, cr REAL NOT NULL DEFAULT 0, devicestatus REAL NOT NULL DEFAULT 0,
  gainx REAL NOT NULL DEFAULT 0, gainy REAL NOT NULL DEFAULT 0, config2 REAL NOT NULL DEFAULT 0,
  lastedc REAL NOT NULL DEFAULT 0, lastidc REAL NOT NULL DEFAULT 0, ocp REAL NOT NULL DEFAULT 0,
  date1 REAL NOT NULL DEFAULT 0, date2 REAL NOT NULL DEFAULT 0, bcr REAL NOT NULL DEFAULT 0,
  z1 REAL NOT NULL DEFAULT 0, z2 REAL NOT NULL DEFAULT 0, f15 REAL NOT NULL DEFAULT 0,
  f16 REAL NOT NULL DEFAULT 0, cosx REAL NOT NULL DEFAULT 0, sinx REAL NOT NULL DEFAULT 0,
  cosy REAL NOT NULL DEFAULT 0, siny REAL NOT NULL DEFAULT 0, duration REAL NOT NULL DEFAULT 0,
  f22 REAL NOT NULL DEFAULT 0, f23 REAL NOT NULL DEFAULT 0, cos3x REAL NOT NULL DEFAULT 0,
  sin3x REAL NOT NULL DEFAULT 0, cos3y REAL NOT NULL DEFAULT 0, sin3y REAL NOT NULL DEFAULT 0,
  data1 REAL NOT NULL DEFAULT 0, data2 REAL NOT NULL DEFAULT 0, fraquality REAL NOT NULL DEFAULT 0,
  ohr REAL NOT NULL DEFAULT 0, dummy REAL NOT NULL DEFAULT 0
);
CREATE TABLE pointdata (           -- raw oscillation samples: 32 rows per FRA point, in ROWID order
  point_id INTEGER NOT NULL REFERENCES point(point_id),
  i REAL NOT NULL,
  e REAL NOT NULL
);
CREATE TABLE analog (              -- analog inputs, channel 1..n per point
  point_id INTEGER NOT NULL REFERENCES point(point_id),
  channel  INTEGER NOT NULL,
  e        REAL NOT NULL,
  PRIMARY KEY (point_id, channel)
);
CREATE TABLE ocp (measurement_id INTEGER NOT NULL, t REAL NOT NULL, e REAL NOT NULL);
CREATE TABLE pretreatment (measurement_id INTEGER NOT NULL, measurementpart_id INTEGER NOT NULL DEFAULT 1,
                           t REAL NOT NULL, y REAL NOT NULL, z REAL NOT NULL);
CREATE TABLE analysis (            -- analyses stored in the measurement file (peaks: type 5)
  analysis_id    INTEGER PRIMARY KEY,
  measurement_id INTEGER NOT NULL,
  description    TEXT NOT NULL DEFAULT '',
  type           INTEGER NOT NULL
);
CREATE TABLE analysis_data (
  analysis_id INTEGER NOT NULL REFERENCES analysis(analysis_id) ON DELETE CASCADE,
  k TEXT NOT NULL, v TEXT NOT NULL,
  PRIMARY KEY (analysis_id, k)
);
-- created on demand by RalvaBex' data reducer (BaseDataReducer.cs:22/44); optional:
CREATE TABLE point_small (point_id INTEGER NOT NULL PRIMARY KEY REFERENCES point(point_id) ON DELETE CASCADE,
                          measurement_id NOT NULL);
