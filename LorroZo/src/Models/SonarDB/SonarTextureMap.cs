/*
 * Packs the ping buffers of a list of segments into square byte textures and records on each
 * segment where its pings landed.
 */
using LorroZo.Core;
using LorroZo.FileHandling.NativeImporters;
using System.Collections.Generic;

namespace LorroZo.Models.SonarDB
{
    public class SonarTextureMap
    {
        public SonarTextureMap()
        {
        }

        /// <summary>
        /// Each texture row holds one ping, and the texture's width is cut into textureMapSize /
        /// pingLength strips, each pingLength bytes wide; x is the row within the current strip and
        /// y is the strip. A segment that would run past the last row starts at row 0 of the next
        /// strip, so a segment is never split. When all strips are used, the texture is emitted and
        /// a new one begun. Example: size 1024 and pings of 256 give 4 strips, and a 300-ping
        /// segment arriving at row 900 moves to the next strip. The final texture is always added,
        /// so the list is never empty.
        /// </summary>
        public static List<byte[]> GenerateTextureMaps(eSonarChannel channel, List<SonarDBSegmentInfo> segmentInfo, int textureMapSize, int pingLength, int compressTime)
        {
            int x, y, i, j;
            byte[] textureBuf;
            List<byte[]> returnValues;
            int slice;

            // compression calculated to fill texture in width
            var compressPings = textureMapSize / pingLength;

            returnValues = new List<byte[]>();
            textureBuf = new byte[textureMapSize * textureMapSize];
            x = 0;
            y = 0;
            slice = 0;
            foreach (var c in segmentInfo)
            {
                var pingBuf = c.GetPingBuffer(pingLength);

                if (x + c.PingCount > textureMapSize)
                {
                    y++;
                    x = 0;
                    if (y >= compressPings)
                    {
                        returnValues.Add(textureBuf);
                        slice++;
                        x = 0;
                        y = 0;
                        textureBuf = new byte[textureMapSize * textureMapSize];
                    }
                }

                for (i = 0; i < c.PingCount; i++)
                {
                    for (j = 0; j < pingLength; j++)
                    {
                        textureBuf[(i + x) * textureMapSize + y * pingLength + j] = pingBuf[i * pingLength + j];
                    }
                }

                // TextureX is the strip's column offset and TextureY the starting row.
                c.TextureSlice = slice;
                c.TextureX = y * pingLength;
                c.TextureY = x;

                x += c.PingCount;
            }
            returnValues.Add(textureBuf);
            return returnValues;
        }
    }
}
