/*
 * Packs the pings of all segments into square byte textures. Each ping is a run of pingLength
 * bytes along a texture row, and segments stack downward inside a vertical strip pingLength wide.
 * A texture holds textureMapSize / pingLength strips, and the slice and position where each
 * segment landed are written back to it.
 */
using System.Collections.Generic;
using LorroZo.Core;
using LorroZo.Models.Sonar;

namespace LorroZo.FileHandling.SonarDB
{
    public class SonarTextureMap
    {
        public static List<byte[]> GenerateTextureMaps(eSonarChannel channel,
                                                       List<SonarDBSegmentInfo> segmentInfo,
            int textureMapSize, int pingLength, int compressTime)
        {
            var segmentsPerRow = textureMapSize / pingLength;
            var textureMaps = new List<byte[]>();
            var bytes = new byte[textureMapSize * textureMapSize];
            var pingsUsed = 0;
            var rowsUsed = 0;
            var textureSlice = 0;
            foreach (var si in segmentInfo)
            {
                var pingBuffer = si.GetPingBuffer(pingLength);
                // A segment is never split: if it would pass the bottom, it starts at the top of
                // the next strip, and after the last strip a new zeroed texture begins. With size
                // 1024 and pingLength 256 there are four strips of 1024 pings each.
                if (pingsUsed + si.PingCount > textureMapSize)
                {
                    //Now switch to next Row
                    rowsUsed++;
                    pingsUsed = 0;
                    //Check if there is not space for a row left
                    if (rowsUsed >= segmentsPerRow)
                    {
                        //Now we have to start a new texture
                        textureMaps.Add(bytes);
                        textureSlice++;
                        pingsUsed = 0;
                        rowsUsed = 0;
                        bytes = new byte[textureMapSize * textureMapSize];
                    }
                }
                for (var p = 0; p < si.PingCount; p++)
                    for (var s = 0; s < pingLength; s++)
                        bytes[(p + pingsUsed) * textureMapSize + rowsUsed * pingLength + s]
                            = pingBuffer[p * pingLength + s];
                si.TextureSlice = textureSlice;
                si.TextureX = rowsUsed * pingLength;
                si.TextureY = pingsUsed;
                pingsUsed += si.PingCount;
            }

            // The current texture is always added, so even an empty segment list yields one
            // texture.
            textureMaps.Add(bytes);
            return textureMaps;
        }
    }
}
