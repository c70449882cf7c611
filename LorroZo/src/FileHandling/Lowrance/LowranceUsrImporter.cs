/*
 * Opens the file just long enough to read the Int16 header version and skip the next Int16. It
 * throws for versions outside 2 to 6, then sends 2 and 3 to LowranceUsr3Importer and 4 to 6 to
 * LowranceUsr4Importer, which reopens the file from the start.
 */
using System;
using System.IO;
using LorroZo.Models.GPSAssets;

namespace LorroZo.FileHandling.Lowrance
{
    public class LowranceUsrImporter
    {
        public LowranceUsrImporter()
        {
        }

        public static LowranceUsrFile ImportUsrFile(string fullFilename)
        {
            short usrVersion = 0;
            using (var br = new BinaryReader(new FileStream(fullFilename, FileMode.Open, FileAccess.Read)))
            {
                usrVersion = br.ReadInt16();
                br.ReadInt16();
                if (usrVersion<2 || usrVersion>6) throw new Exception(@"Invalid usr file, cannot read");
            }

            //If version is < 4, import direct, else use new importer;
            return usrVersion < 4 ? LowranceUsr3Importer.Import(fullFilename) : new LowranceUsr4Importer(fullFilename).Import();
        }
    }
}
