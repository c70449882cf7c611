/*
 * Loads the stored bytes of a segment from a sonar database file and can resample them into a
 * fixed-size image with one byte per pixel. The constructor opens a SonarDBSerializer on the file.
 * Both read_bytes_for_segment overloads load bytes by segment Id, and the sized overload passes
 * them through StretchSegment.
 */
using LorroZo.FileHandling.NativeImporters;
using LorroZo.FileHandling.SonarDB;

namespace LorroZo.FileHandling.Sonar
{
    public class IndexDBImageReader
    {
        private readonly SonarDBSerializer myImageDB;

        public IndexDBImageReader(string filename)
        {
            if (this.myImageDB == null)
            {
                this.myImageDB = new SonarDBSerializer(filename, false);
            }
        }

        public byte[] read_bytes_for_segment(SonarDBSegmentInfo indexEntry)
        {
            return myImageDB.LoadSegmentBytes(indexEntry.Id);
        }
        
        /// <summary>
        /// Each ping is one row of PingLength bytes. Output is row-major, targetWidth by
        /// targetHeight, so PingCount must not exceed targetHeight and segmentBytes must hold
        /// PingCount*PingLength bytes.
        /// </summary>
        public static byte[] StretchSegment(SonarDBSegmentInfo indexEntry, byte[] segmentBytes,  int targetWidth, int targetHeight)
        {
            byte[] masterImageBytes = new byte[targetWidth * targetHeight];

            int i;
            for ( i = 0; i < indexEntry.PingCount; i++)
            {
                for (int j = 0; j < targetWidth; j++)
                {
                    // Picks the nearest source column by scaling. For example, with PingLength 400
                    // and targetWidth 200, column j=1 reads source byte k=2.
                    int k = (int)((float)j / (float)targetWidth * indexEntry.PingLength);
                    masterImageBytes[targetWidth * i + j] = segmentBytes[indexEntry.PingLength * i + k];
                }
            }

            // Repeat the last row into the remaining rows
            for (; i < targetHeight; i++)
            {
                for (int j = 0; j < targetWidth; j++)
                {
                    // Rows after the last ping copy the row above them, so every padded row equals
                    // the last ping row.
                    masterImageBytes[i * targetWidth + j] = masterImageBytes[(i-1) * targetWidth + j];
                }
            }

            return masterImageBytes;
        }
        
        public byte[] read_bytes_for_segment(SonarDBSegmentInfo indexEntry, int width, int height)
        {
            var segmentBytes = myImageDB.LoadSegmentBytes(indexEntry.Id);
            return StretchSegment(indexEntry, segmentBytes, width, height);
        }
    }

}
