INSERT INTO measurements (file, measurement_id, serialnumber, device_alias, start_time, end_time, technique, method, title, project, operator, filesize, muxchannel, dbver, wexchannels, path) VALUES
('cv.idf.sqlite',1,'A10001','Cell A','2026-01-05 10:00:00','2026-01-05 10:01:00','Standard','CyclicVoltammetry','CV sample','Demo','Lab',0,1,9,1,''),
('eis.idf.sqlite',1,'B20002','Cell B','2026-01-06 11:00:00','2026-01-06 11:05:00','Constant E','Impedance','EIS sample','Demo','Lab',0,1,9,1,'');
