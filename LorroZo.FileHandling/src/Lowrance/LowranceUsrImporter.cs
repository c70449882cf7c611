/*
 * Picks a reader for a USR file by peeking at its 16-bit major version. Versions 2 and 3 go to
 * LowranceUsr3Importer, versions 4 to 6 go to LowranceUsr4Importer, and anything else throws.
 */
using System;
using LorroZo.Models.GPSAssets;

namespace LorroZo.FileHandling.Lowrance
{
    public class LowranceUsrImporter
    {
        public static LowranceUsrFile ImportUsrFile(string fullFilename)
        {
            short majorVersion = 0;

            // The peek stream is closed before the chosen importer reopens the file from the
            // start, so the header is read twice.
            using (System.IO.BinaryReader reader = new System.IO.BinaryReader(new System.IO.FileStream(fullFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
            {
                majorVersion = reader.ReadInt16();
                var minorVersion = reader.ReadInt16();

                if ((majorVersion < 2) || (majorVersion > 6))
                    throw new Exception($"USR file format version {majorVersion} not supported (versions 2 - 6 supported)");
            }

            if (majorVersion < 4)
            {
                return LowranceUsr3Importer.Import(fullFilename);
            }
            else
            {
                return new LowranceUsr4Importer(fullFilename).Import();
            }
        }
    }
}
