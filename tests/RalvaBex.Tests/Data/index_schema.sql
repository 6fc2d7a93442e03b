-- ===== <MeasurementPath>index.sqlite (read by RalvaBex only: PanelMeasurements.cs, FilterBox.cs, DeviceStateService.cs, TableCombinator.cs) =====
PRAGMA user_version = 5;          -- GetIndexDatabaseVersion: >=4 uses wexchannels CTE, >=5 adds path
CREATE TABLE measurements (
  file TEXT NOT NULL, measurement_id INTEGER NOT NULL, serialnumber TEXT, device_alias TEXT,
  start_time TEXT, end_time TEXT, technique TEXT, method TEXT, title TEXT, project TEXT, operator TEXT,
  filesize INTEGER, muxchannel INTEGER DEFAULT 1, dbver INTEGER, wexchannels INTEGER DEFAULT 1, path TEXT,
  PRIMARY KEY (file, measurement_id)
);
