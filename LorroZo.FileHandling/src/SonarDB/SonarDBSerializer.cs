/*
 * Stores and reads a sonar log kept as a SQLite database file. The file holds channels and, for
 * each channel, track points, depths, headings, positions, compressed texture maps, an auto-gain
 * lookup table and compressed ping segments with their per-ping times. The constructor opens the
 * file, or creates it and runs an embedded schema script; every other method assumes that worked.
 * Most methods open a fresh connection from `_database.dbConnection` for each call, and write
 * methods reuse one parameterized command inside one transaction. InsertSonarChannel ties the
 * writes together: it adds the channel row, its track points, textures for sidescan and mosaic
 * channels, and then its segments. The Replace methods wipe a whole table and re-add the same
 * series under every channel that LoadChannels returns.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using LorroZo.Core;
using LorroZo.Core.Geo.Geometry;
using LorroZo.FileHandling.SQLite;
using LorroZo.Models.Sonar;

namespace LorroZo.FileHandling.SonarDB
{
    /// <summary>
    /// One instance is bound to one database file for its lifetime; no connection is held open
    /// between calls apart from whatever `_database` keeps.
    /// </summary>
    public class SonarDBSerializer
    {
        /// <summary>
        /// Set once by OpenDatabase in the constructor; because the constructor throws when it
        /// cannot set it, every public method can use it without a null check.
        /// </summary>
        private SQLiteDatabase _database = null;
        private readonly string _fullFilename = string.Empty;
        /// <summary>
        /// Throws a plain Exception when the file is missing and createIfRequired is false, so an
        /// instance never exists without a database behind it.
        /// </summary>
        public SonarDBSerializer(string fullFilename, bool createIfRequired)
        {
            _fullFilename = fullFilename;
            OpenDatabase(fullFilename, createIfRequired);
        }
        /// <summary>
        /// Reads an embedded manifest resource of this assembly as text; the name must be the full
        /// resource name, namespace and folder included, as in the schema name used below.
        /// </summary>
        private static string GetFromResources(string resource)
        {
            var sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resource));
            return sr.ReadToEnd();
        }

        /// <summary>
        /// Three outcomes: an existing file is opened as is, without any schema check; a missing
        /// file is created and given the schema when allowed; anything else ends in the throw. A
        /// second call on an instance that already has a database also reaches the throw.
        /// </summary>
        private void OpenDatabase(string fullFilename, bool createIfRequired)
        {
            // Create a new database file if it doesn't exist
            if (_database == null)
            {
                if (File.Exists(fullFilename))
                {
                    _database = new SQLiteDatabase(fullFilename);
                    return;
                }
                if (createIfRequired)
                {
                    // CreateFile leaves a zero-byte file with no tables, so the schema script must
                    // run before any other method touches it.
                    SQLiteConnection.CreateFile(fullFilename);
                    _database = new SQLiteDatabase(fullFilename);
                    var source = GetFromResources("LorroZo.FileHandling.Resources.TrackDataDBSchema.sql");
                    _database.ExecuteNonQuery(source, false);
                    return;
                }
            }
            // Reached when the file is missing and creation was not requested, or when `_database`
            // was already set.
            throw new Exception("Unable to open Sonar DB file: " + fullFilename);
        }

        /// <summary>
        /// Adds one meta_data row per name/value pair and deletes nothing first. Calling it twice
        /// with the same names leaves duplicate rows, and LoadMetaData then keeps only the last
        /// value the reader returns for each name.
        /// </summary>
        public void InsertMetaData(SonarDBMetaData metaData)
        {
            foreach (var kvp in metaData.NameValuePairs())
            {
                _database.Insert("meta_data", new Dictionary<string, string>
                {
                    {"name", kvp.Key},
                    {"value", kvp.Value}
                });
            }
        }

        /// <summary>
        /// Reads every meta_data row into a dictionary keyed by name and wraps it in a
        /// SonarDBMetaData. Later rows with a repeated name overwrite earlier ones.
        /// </summary>
        public SonarDBMetaData LoadMetaData()
        {
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                // string.Format with no arguments just returns the query text unchanged.
                using (var command = new SQLiteCommand(string.Format("select name,value from meta_data;"), dbAnim))
                {
                    var results = new Dictionary<string, string>();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A row that the reader cannot return as two strings, for example one
                            // with a NULL value, is skipped silently rather than failing the whole
                            // load.
                            try
                            {
                                results[reader.GetString(0)] = reader.GetString(1);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    return new SonarDBMetaData(results);
                }
            }
        }

        /// <summary>
        /// Replaces the depth table for every channel with the same series. The delete runs on its
        /// own before the per-channel inserts, so an exception partway through leaves later
        /// channels with no depth rows. The series is enumerated once per channel, so it must be
        /// re-enumerable. Channels without segments get nothing, because LoadChannels does not list
        /// them.
        /// </summary>
        public void ReplaceDepths(IEnumerable<Tuple<int, float>> depths)
        {
            _database.ExecuteNonQuery("delete from depth;", false);
            foreach (var channel in LoadChannels())
            {
                InsertDepths(channel.dbId, depths);
            }
        }

        /// <summary>
        /// All rows go through one prepared command whose placeholders are created once and then
        /// overwritten for each tuple. They are committed together, so an exception before Commit
        /// leaves none of them saved. An empty series commits an empty transaction.
        /// </summary>
        public void InsertDepths(long channelId, IEnumerable<Tuple<int, float>> depths)
        {
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                var transaction = dbAnim.BeginTransaction();
                using (var command = dbAnim.CreateCommand())
                {
                    // Item1 is stored as time_ms and Item2 as depth. LoadHeadings and
                    // LoadPositions read their own tables back with the same (time, value)
                    // pairing.
                    command.CommandText = "INSERT INTO depth (sonar_channel_id, time_ms, depth) VALUES (@SonarChannelId, @TimeMs, @Depth)";
                    command.Parameters.AddWithValue("@SonarChannelId", "");
                    command.Parameters.AddWithValue("@TimeMs", "");
                    command.Parameters.AddWithValue("@Depth", "");
                    foreach (var depth in depths)
                    {
                        // Values are bound as invariant-culture strings, so a depth of 12.5f is
                        // always written as "12.5" and never as "12,5", whatever the thread
                        // culture.
                        command.Parameters["@SonarChannelId"].Value = channelId.ToString(CultureInfo.InvariantCulture);
                        command.Parameters["@TimeMs"].Value = depth.Item1.ToString(CultureInfo.InvariantCulture);
                        command.Parameters["@Depth"].Value = depth.Item2.ToString(CultureInfo.InvariantCulture);
                        command.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Writes to the same position table as the tuple overload, but takes time, latitude and
        /// longitude from each SonarLogDataPoint and drops its depth.
        /// </summary>
        public void InsertPositions(long channelId, IEnumerable<SonarLogDataPoint> trackPoints)
        {
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                var transaction = dbAnim.BeginTransaction();
                using (var command = dbAnim.CreateCommand())
                {
                    command.CommandText = "INSERT INTO position (sonar_channel_id, time_ms, latitude, longitude) VALUES (@SonarChannelId, @TimeMs, @Latitude, @Longitude)";
                    command.Parameters.AddWithValue("@SonarChannelId", "");
                    command.Parameters.AddWithValue("@TimeMs", "");
                    command.Parameters.AddWithValue("@Latitude", "");
                    command.Parameters.AddWithValue("@Longitude", "");
                    foreach (var trackPoint in trackPoints)
                    {
                        command.Parameters["@SonarChannelId"].Value = channelId.ToString(CultureInfo.InvariantCulture);
                        command.Parameters["@TimeMs"].Value = trackPoint.TimeOffsetMs.ToString(CultureInfo.InvariantCulture);
                        command.Parameters["@Latitude"].Value = trackPoint.Latitude.ToString(CultureInfo.InvariantCulture);
                        command.Parameters["@Longitude"].Value = trackPoint.Longitude.ToString(CultureInfo.InvariantCulture);
                        command.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Replaces the heading table for every listed channel with the same series. It follows the
        /// same delete-then-insert order as ReplaceDepths, with the same rule that the series must
        /// be re-enumerable.
        /// </summary>
        public void ReplaceHeadings(IEnumerable<Tuple<int, float>> headings)
        {
            _database.ExecuteNonQuery("delete from heading;", false);
            foreach (var channel in LoadChannels())
            {
                InsertHeadings(channel.dbId, headings);
            }
        }

        /// <summary>
        /// Same single-transaction, reused-command pattern as InsertDepths. Item1 goes to time_ms
        /// and Item2 to heading.
        /// </summary>
        public void InsertHeadings(long channelId, IEnumerable<Tuple<int, float>> headings)
        {
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                var transaction = dbAnim.BeginTransaction();
                using (var command = dbAnim.CreateCommand())
                {
                    command.CommandText = "INSERT INTO heading (sonar_channel_id, time_ms, heading) VALUES (@SonarChannelId, @TimeMs, @Heading)";
                    command.Parameters.AddWithValue("@SonarChannelId", "");
                    command.Parameters.AddWithValue("@TimeMs", "");
                    command.Parameters.AddWithValue("@Heading", "");
                    foreach (var heading in headings)
                    {
                        command.Parameters["@SonarChannelId"].Value = channelId.ToString(CultureInfo.InvariantCulture);
                        command.Parameters["@TimeMs"].Value = heading.Item1.ToString(CultureInfo.InvariantCulture);
                        command.Parameters["@Heading"].Value = heading.Item2.ToString(CultureInfo.InvariantCulture);
                        command.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Clears every position row, then writes the same position series under each channel from
        /// LoadChannels. A channel with no segments keeps no positions.
        /// </summary>
        public void ReplacePositions(IEnumerable<Tuple<int, Point>> positions)
        {
            _database.ExecuteNonQuery("delete from position;", false);
            foreach (var channel in LoadChannels())
            {
                InsertPositions(channel.dbId, positions);
            }
        }

        /// <summary>
        /// Each tuple is a time in milliseconds and a Point. Latitude and longitude are stored in
        /// separate columns, and LoadPositions rebuilds the Point from them in the same order.
        /// </summary>
        public void InsertPositions(long channelId, IEnumerable<Tuple<int, Point>> positions)
        {
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                var transaction = dbAnim.BeginTransaction();
                using (var command = dbAnim.CreateCommand())
                {
                    command.CommandText = "INSERT INTO position (sonar_channel_id, time_ms, latitude, longitude) VALUES (@SonarChannelId, @TimeMs, @Latitude, @Longitude)";
                    command.Parameters.AddWithValue("@SonarChannelId", "");
                    command.Parameters.AddWithValue("@TimeMs", "");
                    command.Parameters.AddWithValue("@Latitude", "");
                    command.Parameters.AddWithValue("@Longitude", "");
                    foreach (var position in positions)
                    {
                        command.Parameters["@SonarChannelId"].Value = channelId.ToString(CultureInfo.InvariantCulture);
                        command.Parameters["@TimeMs"].Value = position.Item1.ToString(CultureInfo.InvariantCulture);
                        command.Parameters["@Latitude"].Value = position.Item2.Latitude.ToString(CultureInfo.InvariantCulture);
                        command.Parameters["@Longitude"].Value = position.Item2.Longitude.ToString(CultureInfo.InvariantCulture);
                        command.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Clears track_points for all channels, then re-adds the same points under each channel
        /// that has segments.
        /// </summary>
        public void ReplaceTrackPoints(IEnumerable<SonarLogDataPoint> trackPoints)
        {
            _database.ExecuteNonQuery("delete from track_points;", false);
            foreach (var channel in LoadChannels())
            {
                InsertTrackPoints(channel.dbId, trackPoints);
            }
        }

        /// <summary>
        /// Stores each point's TimeOffsetMs, Latitude, Longitude and DepthCm. LoadTrackPoints later
        /// reads depth back as a double and passes it as the third constructor argument.
        /// </summary>
        public void InsertTrackPoints(long channelId, IEnumerable<SonarLogDataPoint> trackPoints)
        {
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                var transaction = dbAnim.BeginTransaction();
                using (var command = dbAnim.CreateCommand())
                {
                    command.CommandText = "INSERT INTO track_points (sonar_channel_id, time_ms, latitude, longitude, depth) VALUES (@SonarChannelId, @TimeMs, @Latitude, @Longitude, @Depth)";
                    command.Parameters.AddWithValue("@SonarChannelId", "");
                    command.Parameters.AddWithValue("@TimeMs", "");
                    command.Parameters.AddWithValue("@Latitude", "");
                    command.Parameters.AddWithValue("@Longitude", "");
                    command.Parameters.AddWithValue("@Depth", "");
                    foreach (var trackPoint in trackPoints)
                    {
                        command.Parameters["@SonarChannelId"].Value = channelId.ToString(CultureInfo.InvariantCulture);
                        command.Parameters["@TimeMs"].Value = trackPoint.TimeOffsetMs.ToString(CultureInfo.InvariantCulture);
                        command.Parameters["@Latitude"].Value = trackPoint.Latitude.ToString(CultureInfo.InvariantCulture);
                        command.Parameters["@Longitude"].Value = trackPoint.Longitude.ToString(CultureInfo.InvariantCulture);
                        command.Parameters["@Depth"].Value = trackPoint.DepthCm.ToString(CultureInfo.InvariantCulture);
                        command.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Write order matters: the channel row comes first because its id is the foreign key for
        /// everything after it. Textures are generated from the segments before InsertSonarSegments
        /// runs, and that call rewrites the Id of each written segment in the caller's list.
        /// Channels other than Mosaic, Starboard and Port get segments and track points but no
        /// texture maps.
        /// </summary>
        public long InsertSonarChannel(eSonarChannel channel, int frequency, List<SonarDBSegmentInfo> segments, List<SonarLogDataPoint> trackPoints)
        {
            // The channel is stored as its enum name in quotes, for example 'Port', which
            // LoadChannels turns back into the enum with Enum.Parse. The frequency is stored as an
            // invariant-culture integer.
            _database.ExecuteNonQuery("insert into sonar_channel (channel,frequency) values ('" + channel + "'," + frequency.ToString(CultureInfo.InvariantCulture) + ");", false);
            var id = _database.LastInsertedID("sonar_channel");
            InsertTrackPoints(id, trackPoints);
            // These three values are passed both to the generator and to InsertTextureMaps. There,
            // 2048 is stored as size, 512 as ping_length and 1 as time_compression, and
            // LoadTextureMaps later returns them through its out parameters.
            const int TEXTURE_SIZE = 2048;
            const int sidescanCompressTimeInc = 512;
            const int sidescanDepthCompress = 1;
            if (channel == eSonarChannel.Mosaic || channel == eSonarChannel.Starboard || channel == eSonarChannel.Port)
            {
                // Generate sonar textures and insert them into the database
                InsertTextureMaps(id, SonarTextureMap.GenerateTextureMaps(channel, segments,
                    TEXTURE_SIZE, sidescanCompressTimeInc, sidescanDepthCompress), TEXTURE_SIZE, sidescanCompressTimeInc, sidescanDepthCompress);
            }
            InsertSonarSegments(id, segments);
            return id;
        }

        /// <summary>
        /// Swaps the Port and Starboard labels between two existing channel rows. Everything keyed
        /// by channel id, such as segments, textures and track data, stays attached to its row and
        /// so now appears under the other side. It expects both channels to be listed by
        /// LoadChannels.
        /// </summary>
        public void SwapSidescanChannels()
        {
            var channels = LoadChannels();
            var port = channels.FirstOrDefault(p => p.Channel == eSonarChannel.Port);
            var starboard = channels.FirstOrDefault(p => p.Channel == eSonarChannel.Starboard);
            // Both updates share one transaction, so no reader ever sees both rows carrying the
            // same label partway through the swap.
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                var transaction = dbAnim.BeginTransaction();
                using (var command = dbAnim.CreateCommand())
                {
                    command.CommandText = "update sonar_channel set channel=@Channel where id=@Id;";
                    command.Parameters.AddWithValue("@Channel", "");
                    command.Parameters.AddWithValue("@Id","");
                    // The port row receives the starboard name and the starboard row receives the
                    // port name. The names come from the values read before either update ran.
                    command.Parameters["@Id"].Value = port.dbId.ToString(CultureInfo.InvariantCulture);
                    command.Parameters["@Channel"].Value = starboard.Channel.ToString();
                    command.ExecuteNonQuery();
                    command.Parameters["@Id"].Value = starboard.dbId.ToString(CultureInfo.InvariantCulture);
                    command.Parameters["@Channel"].Value = port.Channel.ToString();
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Returns the decompressed texture slices of the channel that carries the given label, in
        /// ascending slice order. The out parameters stay -1 when no rows match. Otherwise they
        /// hold the values of the last row read, which InsertTextureMaps writes identically for
        /// every slice of a channel.
        /// </summary>
        public List<byte[]> LoadTextureMaps(eSonarChannel channel, out int textureSize, out int pingLength, out int timeCompression)
        {
            textureSize = -1;
            pingLength = -1;
            timeCompression = -1;

            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                // The channel is matched by its stored name, formatted straight into the SQL from
                // the enum, rather than by id.
                using (var command = new SQLiteCommand("select size, slice, ping_length, time_compression, texture from channel_texture_map " +
                    string.Format("inner join sonar_channel where channel_texture_map.sonar_channel_id=sonar_channel.id and sonar_channel.channel='{0}' order by slice;", channel), dbAnim))
                {
                    var textures = new List<Tuple<long, byte[]>>();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            textureSize = reader.GetInt32(0);
                            var slice = reader.GetInt32(1);
                            pingLength = reader.GetInt32(2);
                            timeCompression = reader.GetInt32(3);
                            textures.Add(new Tuple<long, byte[]>(slice, (byte[])reader["texture"]));
                        }
                    }
                    // decompress in parallel
                    var all = new ConcurrentBag<Tuple<long, byte[]>>();
                    // ConcurrentBag keeps no order, so the SQL "order by slice" is lost here and
                    // the list is sorted again by slice before returning.
                    Parallel.ForEach(textures, texture => all.Add(new Tuple<long, byte[]>(texture.Item1, Decompress(texture.Item2))));

                    var ordering = all.ToList();
                    ordering.Sort((l, r) => l.Item1.CompareTo(r.Item1));
                    return ordering.Select(segment => segment.Item2).ToList();
                }
            }
        }
		
        /// <summary>
        /// Writes each map as one row, numbered by its list index from 0, and GZip-compresses it.
        /// Channel id, size, ping length and time compression are bound once and shared by all
        /// slices, all within one transaction.
        /// </summary>
        private void InsertTextureMaps(long channelId, List<byte[]> textureMaps, int textureSize, int pingLength, int compressTime)
        {
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                var transaction = dbAnim.BeginTransaction();
                using (var command = dbAnim.CreateCommand())
                {
                    command.CommandText = "INSERT INTO channel_texture_map (sonar_channel_id, size, slice, ping_length, time_compression, texture) " +
                        "VALUES (@SonarChannelId, @Size, @Slice, @PingLength, @TimeCompression, @Texture)";
                    command.Parameters.AddWithValue("@SonarChannelId", channelId.ToString(CultureInfo.InvariantCulture));
                    command.Parameters.AddWithValue("@Size", textureSize.ToString(CultureInfo.InvariantCulture));
                    command.Parameters.AddWithValue("@Slice", "");
                    command.Parameters.AddWithValue("@PingLength", pingLength.ToString(CultureInfo.InvariantCulture));
                    command.Parameters.AddWithValue("@TimeCompression", compressTime.ToString(CultureInfo.InvariantCulture));
                    // The texture placeholder starts as null and is given the compressed byte
                    // array for each slice inside the loop.
                    command.Parameters.AddWithValue("@Texture", null);
                    for (var slice = 0; slice < textureMaps.Count; slice++)
                    {
                        command.Parameters["@Slice"].Value = slice.ToString(CultureInfo.InvariantCulture);
                        command.Parameters["@Texture"].Value = Compress(textureMaps[slice]);
                        command.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Saves one auto-gain row for a channel. The float lookup table is flattened row by row
        /// into bytes and GZip-compressed. For example, a 50 by 256 table becomes 50 × 256 × 4 =
        /// 51,200 bytes before compression.
        /// </summary>
        public void InsertAutoGain(long channelId, sidescan_auto_gain autoGain)
        {
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                var transaction = dbAnim.BeginTransaction();
                var dataBytes = new byte[autoGain.normalized_value_lookup_table.GetLength(0) * autoGain.normalized_value_lookup_table.GetLength(1) * sizeof(float)];
                // Buffer.BlockCopy copies the raw float memory of the two-dimensional array in
                // row-major order; LoadAutoGain reverses it the same way.
                Buffer.BlockCopy(autoGain.normalized_value_lookup_table, 0, dataBytes, 0, dataBytes.Length);

                using (var command = dbAnim.CreateCommand())
                {
                    command.CommandText = @"INSERT INTO sonar_channel_autogain (sonar_channel_id, num_bands, width_bins, 
                                width_bin_size, look_up_table) VALUES (@SonarChannelId, @NumBands, @WidthBins, @WidthBinSize, @LookUpTable)";
                    command.Parameters.AddWithValue("@SonarChannelId", channelId.ToString(CultureInfo.InvariantCulture));
                    command.Parameters.AddWithValue("@NumBands", autoGain.num_bands.ToString(CultureInfo.InvariantCulture));
                    command.Parameters.AddWithValue("@WidthBins", autoGain.width_bins.ToString(CultureInfo.InvariantCulture));
                    command.Parameters.AddWithValue("@WidthBinSize", autoGain.width_bin_size.ToString(CultureInfo.InvariantCulture));
                    command.Parameters.AddWithValue("@LookUpTable", Compress(dataBytes));
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Returns the first auto-gain row for the channel, or null when there is none. The table
        /// is always rebuilt as 50 by 256 floats, whatever num_bands and width_bins say. BlockCopy
        /// takes exactly 51,200 bytes, so the decompressed blob must be at least that long, and any
        /// extra bytes are ignored.
        /// </summary>
        public sidescan_auto_gain LoadAutoGain(long channelId)
        {
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                using (var command = new SQLiteCommand(@"select num_bands, width_bins, width_bin_size, look_up_table from sonar_channel_autogain where sonar_channel_id=" +
                    channelId.ToString(CultureInfo.InvariantCulture) + ";", dbAnim))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The reader hands back SQLite integers as long, so each value is
                            // unboxed as long before narrowing to int.
                            var num_bands = (int)(long)reader["num_bands"];
                            var width_bins = (int)(long)reader["width_bins"];
                            var width_bin_size = (int)(long)reader["width_bin_size"];
                            var lookUpTableDataBytes = Decompress((byte[])reader["look_up_table"]);

                            var look_up_table = new float[50, 256];
                            Buffer.BlockCopy(lookUpTableDataBytes, 0, look_up_table, 0, look_up_table.GetLength(0) * look_up_table.GetLength(1) * sizeof(float));

                            return new sidescan_auto_gain(num_bands, width_bins, width_bin_size, look_up_table);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Inflates a GZip blob fully into memory and returns a new byte array. Every blob column
        /// written by this class goes through Compress first, so these are the pairs used
        /// throughout.
        /// </summary>
        private static byte[] Decompress(byte[] input)
        {
            var output = new MemoryStream();
            using (var dstream = new MemoryStream(input))
            using (var stream = new GZipStream(dstream, CompressionMode.Decompress))
            {
                stream.CopyTo(output);
            }
            output.Position = 0;
            return output.ToArray();
        }

        /// <summary>
        /// Deflates a byte array with GZip at optimal level.
        /// </summary>
        private static byte[] Compress(byte[] data)
        {
            using (var compressedStream = new MemoryStream())
            using (var zipStream = new GZipStream(compressedStream, CompressionLevel.Optimal))
            {
                zipStream.Write(data, 0, data.Length);
                // Closing the GZip stream flushes its remaining buffered data and footer into
                // compressedStream. ToArray is read after that, so the returned bytes form a
                // complete archive.
                zipStream.Close();
                return compressedStream.ToArray();
            }
        }

        /// <summary>
        /// Returns the channel's positions in time order. Latitude is passed as the first Point
        /// argument and longitude as the second, matching how InsertPositions splits them.
        /// </summary>
        public List<Tuple<int, Point>> LoadPositions(long channelId)
        {
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                using (var command = new SQLiteCommand(@"select time_ms, latitude, longitude from position where sonar_channel_id=" +
                    channelId.ToString(CultureInfo.InvariantCulture) + " order by time_ms;", dbAnim))
                {
                    var positions = new List<Tuple<int, Point>>();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            positions.Add(new Tuple<int, Point>(reader.GetInt32(0), new Point(reader.GetDouble(1), reader.GetDouble(2))));
                        }
                    }
                    return positions;
                }
            }
        }

        /// <summary>
        /// Headings are returned in time order for the given channel.
        /// </summary>
        public List<Tuple<int, float>> LoadHeadings(long channelId)
        {
            // Unlike the other loaders, this query binds the channel id as a parameter instead of
            // joining it into the SQL text.
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                using (var command = new SQLiteCommand(@"select time_ms, heading from heading where sonar_channel_id=@SonarChannelId order by time_ms;", dbAnim))
                {
                    command.Parameters.AddWithValue("@SonarChannelId", channelId);
                    var headings = new List<Tuple<int, float>>();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            headings.Add(new Tuple<int, float>(reader.GetInt32(0), reader.GetFloat(1)));
                        }
                    }
                    return headings;
                }
            }
        }

        /// <summary>
        /// Rebuilds track points in time order. Latitude, longitude and depth are read as doubles
        /// and time as int, and the last two constructor arguments are filled with 0d and null.
        /// </summary>
        public List<SonarLogDataPoint> LoadTrackPoints(long channelId)
        {
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                using (var command = new SQLiteCommand(@"select time_ms, latitude, longitude, depth from track_points where sonar_channel_id=" +
                    channelId.ToString(CultureInfo.InvariantCulture) + " order by time_ms;", dbAnim))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        var trackPoints = new List<SonarLogDataPoint>();
                        while (reader.Read())
                        {
                            trackPoints.Add(new SonarLogDataPoint(
                                reader.GetDouble(1), reader.GetDouble(2), reader.GetDouble(3), reader.GetInt32(0), 0d, null));
                        }
                        return trackPoints;
                    }
                }
            }
        }

        /// <summary>
        /// A value-type snapshot of one sonar_channel row together with the time span of its
        /// segments. Copies are independent, so changing a field changes nothing in the database.
        /// </summary>
        public struct ChannelInfo
        {
            public eSonarChannel Channel;
            public int Frequency;
            public long dbId;
            public long StartTimeMs;
            public long EndTimeMs;
        }

        /// <summary>
        /// Lists one entry per channel with its earliest segment start and latest segment end.
        /// Because of the inner join, a channel with no sonar_segment rows is left out, and the
        /// Replace methods and SwapSidescanChannels inherit that. A stored channel name that is not
        /// an eSonarChannel member makes Enum.Parse throw.
        /// </summary>
        public List<ChannelInfo> LoadChannels()
        {
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                using (var command = new SQLiteCommand(@"select sonar_channel.id, channel, frequency, min(sonar_segment.start_time), " +
                    "max(sonar_segment.end_time) from sonar_channel " +
                    "join sonar_segment on sonar_segment.sonar_channel_id = sonar_channel.id group by sonar_channel.id;", dbAnim))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        var channels = new List<ChannelInfo>();
                        while (reader.Read())
                        {
                            var id = reader.GetInt64(0);
                            var channel = (eSonarChannel)Enum.Parse(typeof(eSonarChannel), reader.GetString(1));
                            // NULL frequency or times become 0 rather than throwing.
                            var frequency = reader.IsDBNull(2) ? 0 : reader.GetInt32(2);
                            var start = reader.IsDBNull(3) ? 0 : reader.GetInt64(3);
                            var end = reader.IsDBNull(4) ? 0 : reader.GetInt64(4);
                            channels.Add(new ChannelInfo
                            {
                                Channel = channel,
                                dbId = id,
                                Frequency = frequency,
                                StartTimeMs = start,
                                EndTimeMs = end
                            });
                        }
                        return channels;
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the given segments' ping data in one query, for example "where id in (3,7,9)",
        /// then decompresses it in parallel. Results come back in ascending id order, not in the
        /// caller's order. An id missing from the database yields no entry, and so does a row whose
        /// id matches no passed segment. Each result is padded to targetNumPings × targetPingLength
        /// bytes. The segments sequence is enumerated more than once, so it must be re-enumerable.
        /// </summary>
        public List<byte[]> LoadSegmentBytes(IEnumerable<SonarDBSegmentInfo> segments, int targetPingLength, int targetNumPings)
        {
            var results = new List<byte[]>();
            var segmentSet = new List<Tuple<long, byte[]>>();
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                using (var command = new SQLiteCommand(string.Format("select id, ping_data from sonar_segment where id in ({0}) order by id;",
                    string.Join(",", segments.Select(x => x.Id.ToString(CultureInfo.InvariantCulture))).TrimEnd(',')), dbAnim))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            segmentSet.Add(new Tuple<long, byte[]>(reader.GetInt64(0), (byte[])reader["ping_data"]));
                        }
                    }
                }

                // decompress in parallel
                var all = new ConcurrentBag<Tuple<long, byte[]>>();
                Parallel.ForEach(segmentSet, segment => all.Add(new Tuple<long, byte[]>(segment.Item1, Decompress(segment.Item2))));

                // Sorting by id puts the ordering back after parallel decompression through the
                // unordered bag.
                var ordering = all.ToList();
                ordering.Sort((l, r) => l.Item1.CompareTo(r.Item1));

                foreach (var segment in ordering)
                {
                    var segmentInfo = segments.FirstOrDefault(p => p.Id == segment.Item1);
                    if (segmentInfo != null)
                    {
                        // targetNumPings is passed as the textureSize argument and
                        // targetPingLength as pingLength, so each buffer is targetNumPings ×
                        // targetPingLength bytes long.
                        results.Add(StretchAndPadSegmentBytes(segmentInfo, segment.Item2, targetNumPings, targetPingLength));
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Stretches one segment's ping data through IndexDBImageReader.StretchSegment and copies
        /// the result to the front of a zero-filled buffer of textureSize × pingLength bytes. For
        /// example, with pingLength 512 and textureSize 2048, the buffer is 1,048,576 bytes. If the
        /// stretched data is 153,600 bytes, it fills the start and the rest stays zero. Stretched
        /// data larger than the buffer would overrun it in the copy loop.
        /// </summary>
        private byte[] StretchAndPadSegmentBytes(SonarDBSegmentInfo segment, byte[] segmentBytes, int textureSize, int pingLength)
        {
            // size of ping lines
            var stretchedBytes = IndexDBImageReader.StretchSegment(segment, segmentBytes, pingLength, segment.PingCount);

            var paddedBytes = new byte[textureSize * pingLength];
            for (var i = 0; i < stretchedBytes.GetLength(0); i++)
            {
                paddedBytes[i] = stretchedBytes[i];
            }
            return paddedBytes;
        }

        /// <summary>
        /// Returns one segment's decompressed ping data exactly as stored, with no stretching or
        /// padding, or null when no row has that id.
        /// </summary>
        public byte[] LoadSegmentBytes(long id)
        {
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                using (var command = new SQLiteCommand("select ping_data from sonar_segment where id=" + id.ToString(CultureInfo.InvariantCulture) + ";", dbAnim))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            return Decompress((byte[])reader["ping_data"]);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Loads a channel's segments in start-time order, then attaches their ping times in a
        /// second query on the same connection. The channel value is stamped onto each segment from
        /// the argument, not read from the database.
        /// </summary>
        public List<SonarDBSegmentInfo> LoadSonarSegments(long channelId, eSonarChannel channel)
        {
            var segments = new List<SonarDBSegmentInfo>();
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                using (var command = new SQLiteCommand("select id, start_time, end_time, ping_length, num_pings, upper_limit, lower_limit, " +
                    "texture_slice, texture_y, texture_x from sonar_segment where sonar_channel_id=" + channelId.ToString(CultureInfo.InvariantCulture) +
                    " order by start_time;", dbAnim))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            segments.Add(new SonarDBSegmentInfo
                            {
                                Id = reader.GetInt64(0),
                                Channel = channel,
                                StartTimeMs = reader.GetInt32(1),
                                EndTimeMs = reader.GetInt32(2),
                                PingLength = reader.GetInt32(3),
                                PingCount = reader.GetInt32(4),
                                UpperLimit = reader.GetDouble(5),
                                LowerLimit = reader.GetDouble(6),
                                TextureSlice = reader.GetInt32(7),
                                TextureY = reader.GetInt32(8),
                                TextureX = reader.GetInt32(9)
                            });
                        }
                    }
                }
                // Fetches ping times for every segment of the channel at once, ordered by segment
                // and then by ping_time. Each list therefore comes out in time order.
                using (var command = new SQLiteCommand("select sonar_segment_id, ping_offset, ping_time from sonar_segment_ping_times " +
                    "inner join sonar_segment on sonar_segment.id=sonar_segment_ping_times.sonar_segment_id " +
                    "where sonar_segment.sonar_channel_id=" + channelId.ToString(CultureInfo.InvariantCulture) + " order by sonar_segment_id, ping_time;", dbAnim))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        // Groups (ping_offset, ping_time) pairs by segment id. Segments with no
                        // ping-time rows are left untouched below and keep whatever PingTimes they
                        // had.
                        var tempDic = new Dictionary<long, List<Tuple<int, int>>>();
                        while (reader.Read())
                        {
                            var segmentId = reader.GetInt64(0);
                            List<Tuple<int, int>> items;
                            tempDic.TryGetValue(segmentId, out items);

                            if (items == null)
                                tempDic[segmentId] = items = new List<Tuple<int, int>>();

                            items.Add(new Tuple<int, int>(reader.GetInt32(1), reader.GetInt32(2)));
                        }
                        foreach (var segment in segments)
                        {
                            if (tempDic.ContainsKey(segment.Id))
                                segment.PingTimes = tempDic[segment.Id];
                        }
                        return segments;
                    }
                }
            }
        }

        /// <summary>
        /// Writes segments and their ping-time rows in one transaction, so either all of them are
        /// saved or none are. Segments with PingLength 0 or less are skipped entirely.
        /// </summary>
        public void InsertSonarSegments(long channelId, List<SonarDBSegmentInfo> segments)
        {
            using (var dbAnim = new SQLiteConnection(_database.dbConnection, true))
            {
                dbAnim.Open();
                var transaction = dbAnim.BeginTransaction();

                // Id is retrieved separately, this is to set the correct SonarSegmentId in the segment pings table
                var nextId = Math.Max(0, _database.LastInsertedID("sonar_segment")) + 1;

                using (var command = dbAnim.CreateCommand())
                {
                    command.CommandText = "INSERT INTO sonar_segment (sonar_channel_id, start_time, end_time, ping_length, num_pings, upper_limit, lower_limit, " +
                                          "texture_slice, texture_y, texture_x, ping_data) " +
                                          "VALUES (@SonarChannelId, @StartTime, @EndTimeMs, @PingLength, @NumPings, @UpperLimit, @LowerLimit, @TextureSlice, @TextureY, " +
                                          "@TextureX, @PingData)";

                    command.Parameters.AddWithValue("@SonarChannelId", "");
                    command.Parameters.AddWithValue("@StartTime", "");
                    command.Parameters.AddWithValue("@EndTimeMs", "");
                    command.Parameters.AddWithValue("@PingLength", "");
                    command.Parameters.AddWithValue("@NumPings", "");
                    command.Parameters.AddWithValue("@UpperLimit", "");
                    command.Parameters.AddWithValue("@LowerLimit", "");
                    command.Parameters.AddWithValue("@TextureSlice", "");
                    command.Parameters.AddWithValue("@TextureY", "");
                    command.Parameters.AddWithValue("@TextureX", "");
                    command.Parameters.AddWithValue("@PingData", null);
                    foreach (var segment in segments)
                    {
                        if (segment.PingLength > 0)
                        {
                            var pingLenth = segment.PingLength;
                            command.Parameters["@SonarChannelId"].Value = channelId.ToString(CultureInfo.InvariantCulture);
                            command.Parameters["@StartTime"].Value = segment.StartTimeMs.ToString(CultureInfo.InvariantCulture);
                            command.Parameters["@EndTimeMs"].Value = segment.EndTimeMs.ToString(CultureInfo.InvariantCulture);
                            command.Parameters["@PingLength"].Value = pingLenth.ToString(CultureInfo.InvariantCulture);
                            command.Parameters["@NumPings"].Value = segment.PingCount.ToString(CultureInfo.InvariantCulture);
                            command.Parameters["@UpperLimit"].Value = segment.UpperLimit.ToString(CultureInfo.InvariantCulture);
                            command.Parameters["@LowerLimit"].Value = segment.LowerLimit.ToString(CultureInfo.InvariantCulture);
                            command.Parameters["@TextureSlice"].Value = segment.TextureSlice.ToString(CultureInfo.InvariantCulture);
                            command.Parameters["@TextureY"].Value = segment.TextureY.ToString(CultureInfo.InvariantCulture);
                            command.Parameters["@TextureX"].Value = segment.TextureX.ToString(CultureInfo.InvariantCulture);
                            // Ping data is taken from the segment at its own ping length and
                            // GZip-compressed before binding. LoadSegmentBytes decompresses it
                            // again.
                            command.Parameters["@PingData"].Value = Compress(segment.GetPingBuffer(pingLenth));

                            command.ExecuteNonQuery();
                        }
                    }
                }
                // Ids are written back onto the caller's written segment objects in list order, so
                // the caller's list is changed by this call. A skipped segment keeps its old id and
                // gets no ping-time rows. The ping-time inserts below, and any later
                // LoadSegmentBytes call with these objects, use these ids.
                var written = segments.Where(segment => segment.PingLength > 0).ToList();
                // The position in the filtered list matches insert order, since the loop above
                // inserted exactly these segments in this order.
                for (var i = 0; i < written.Count; i++)
                {
                    written[i].Id = nextId + i;
                }
                using (var command = dbAnim.CreateCommand())
                {
                    command.CommandText = "INSERT INTO sonar_segment_ping_times (sonar_segment_id, ping_offset, ping_time) VALUES (@SonarSegmentId, @PingOffset, @PingTime)";
                    command.Parameters.AddWithValue("@SonarSegmentId", "");
                    command.Parameters.AddWithValue("@PingOffset", "");
                    command.Parameters.AddWithValue("@PingTime", "");
                    foreach (var segment in written)
                    {
                        // Each ping-time row points at the id assigned just above, one row per
                        // (offset, time) pair in the segment's PingTimes.
                        command.Parameters["@SonarSegmentId"].Value = segment.Id.ToString(CultureInfo.InvariantCulture);
                        foreach (var pingOffsetToTime in segment.PingTimes)
                        {
                            command.Parameters["@PingOffset"].Value = pingOffsetToTime.Item1.ToString(CultureInfo.InvariantCulture);
                            command.Parameters["@PingTime"].Value = pingOffsetToTime.Item2.ToString(CultureInfo.InvariantCulture);
                            command.ExecuteNonQuery();
                        }
                    }
                }
                transaction.Commit();
            }
        }
    }
}
