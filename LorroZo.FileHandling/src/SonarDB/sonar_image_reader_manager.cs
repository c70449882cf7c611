/*
 * Reads stored sonar segment bytes from an index database and can stretch them to a fixed image
 * size. A static cache hands out one reader per channel and file name pair.
 */
using System;
using System.Collections.Generic;
using LorroZo.Core;
using LorroZo.Models.Sonar;

namespace LorroZo.FileHandling.SonarDB
{
    public class IndexDBImageReader
    {
        private readonly SonarDBSerializer _serializer;

        public IndexDBImageReader(string filename)
        {
            if (_serializer == null)
                _serializer = new SonarDBSerializer(filename, false);
        }

        public byte[] read_bytes_for_segment(SonarDBSegmentInfo indexEntry)
        {
            return _serializer.LoadSegmentBytes(indexEntry.Id);
        }

        /// <summary>
        /// Each ping row is resampled to targetWidth by nearest sample; with PingLength 100 and
        /// targetWidth 400, column 250 takes sample 62. Below PingCount rows, the last ping row is
        /// repeated down to targetHeight.
        /// </summary>
        public static byte[] StretchSegment(SonarDBSegmentInfo indexEntry,
                                            byte[] segmentBytes,
                                            int targetWidth, int targetHeight)
        {
            var stretched = new byte[targetWidth * targetHeight];
            int vp;
            for (vp = 0; vp < indexEntry.PingCount; vp++)
                for (int up = 0; up < targetWidth; up++)
                {
                    var ip = (int) ((float) up / targetWidth * indexEntry.PingLength);
                    stretched[targetWidth * vp + up] =
                        segmentBytes[indexEntry.PingLength * vp + ip];
                }

            for (; vp < targetHeight; vp++)
                for (int up = 0; up < targetWidth; up++)
                    stretched[vp * targetWidth + up] =
                        stretched[(vp - 1) * targetWidth + up];
            return stretched;
        }

        public byte[] read_bytes_for_segment(SonarDBSegmentInfo indexEntry, int width, int height)
        {
            var bytes = _serializer.LoadSegmentBytes(indexEntry.Id);
            return StretchSegment(indexEntry, bytes, width, height);
        }
    }

    public class sonar_image_reader_manager
    {
        /// <summary>
        /// Created on first use by the property below.
        /// </summary>
        private static Dictionary<Tuple<eSonarChannel, string>, IndexDBImageReader> _sonar_viewer_image_readers;

        private static Dictionary<Tuple<eSonarChannel, string>, IndexDBImageReader> SonarViewerImageReaders
        {
            get
            {
                if (_sonar_viewer_image_readers == null)
                    _sonar_viewer_image_readers
                        = new Dictionary<Tuple<eSonarChannel, string>, IndexDBImageReader>();
                return _sonar_viewer_image_readers;
            }
        }

        /// <summary>
        /// Readers are only removed from the dictionary; later requests build new ones.
        /// </summary>
        public static void clear_image_readers()
        {
            SonarViewerImageReaders.Clear();
        }

        public static IndexDBImageReader get_image_reader(eSonarChannel reader_channel, string filename)
        {
            IndexDBImageReader reader;
            // Lookup and insertion run under a lock on the dictionary, so concurrent callers
            // asking for one key get the same reader.
            lock (SonarViewerImageReaders)
            {
                // The key includes the channel even though the reader is built from the file name
                // alone, so two channels of one file get separate readers.
                var uri = new Tuple<eSonarChannel, string>(reader_channel, filename);
                if (SonarViewerImageReaders.TryGetValue(uri, out reader))
                    return reader;
                reader = new IndexDBImageReader(filename);
                SonarViewerImageReaders[uri] = reader;
            }

            return reader;
        }
    }
}
