/*
 * Chooses a native sonar log reader for a file by testing its extension against each known one in
 * turn; an unrecognised extension, a name with no extension and .rsd all give null, so callers
 * must check the result before enumerating.
 */
using System.IO;
using LorroZo.Models.Sonar;

namespace LorroZo.FileHandling.NativeImporters.LogFileReaders
{
    public static class NativeSonarLogReaderFactory
    {
        public static native_sonar_log_reader CreateLogReaderForFile(string fullFilename,
            sonar_log_import_options profile)
        {
            //
            // use the logfile extension, if we have one. old file formats don't have extensions.
            var extension = Path.GetExtension(fullFilename)?.ToLower();

            // Matching ignores case because the extension was lowercased, so "TRACK.SL2" picks the
            // SL2 reader.
            if (extension == ".sl2")
                return new native_sl2_log_reader(fullFilename);
            if (extension == ".sl3")
                return new native_sl3_log_reader(fullFilename);
            if (extension == ".slg")
                return new native_slg_log_reader(fullFilename);
            if (extension == ".tsl2")
                return new native_toslon_log_reader(fullFilename);
            // Only the .son reader is given the import options profile.
            if (extension == ".son")
                return new native_hb_log_reader(fullFilename, profile);
            if (extension == ".rsd")
                return null;
            if (extension == ".xtf")
                return new NativeXtfLogReader(fullFilename);
            if (extension == ".log")
                return new native_echologger_log_reader(fullFilename);

            return null;
        }
    }
}
