-- Sonar log index (.idx) schema, run once by SonarDBSerializer on a new file.
-- AUTOINCREMENT keeps sqlite_sequence, which SQLiteDatabase.LastInsertedID reads.
CREATE TABLE meta_data (name TEXT, value TEXT);
CREATE TABLE sonar_channel (id INTEGER PRIMARY KEY AUTOINCREMENT, channel TEXT NOT NULL, frequency INTEGER);
CREATE TABLE track_points (sonar_channel_id INTEGER NOT NULL, time_ms INTEGER, latitude REAL, longitude REAL, depth REAL);
CREATE TABLE position (sonar_channel_id INTEGER NOT NULL, time_ms INTEGER, latitude REAL, longitude REAL);
CREATE TABLE depth (sonar_channel_id INTEGER NOT NULL, time_ms INTEGER, depth REAL);
CREATE TABLE heading (sonar_channel_id INTEGER NOT NULL, time_ms INTEGER, heading REAL);
CREATE TABLE sonar_segment (id INTEGER PRIMARY KEY AUTOINCREMENT, sonar_channel_id INTEGER NOT NULL, start_time INTEGER, end_time INTEGER,
    ping_length INTEGER, num_pings INTEGER, upper_limit REAL, lower_limit REAL, texture_slice INTEGER, texture_y INTEGER, texture_x INTEGER, ping_data BLOB);
CREATE TABLE sonar_segment_ping_times (sonar_segment_id INTEGER NOT NULL, ping_offset INTEGER, ping_time INTEGER);
CREATE TABLE channel_texture_map (sonar_channel_id INTEGER NOT NULL, size INTEGER, slice INTEGER, ping_length INTEGER, time_compression INTEGER, texture BLOB);
CREATE TABLE sonar_channel_autogain (sonar_channel_id INTEGER NOT NULL, num_bands INTEGER, width_bins INTEGER, width_bin_size INTEGER, look_up_table BLOB);
