/*
 * Picks the index database importer for a sonar type: hd_active_sonar gets
 * SL2SidescanIndexDBImporter, and every other type gets the plain SonarIndexDBImporter.
 */
using LorroZo.Core;

namespace LorroZo.FileHandling.NativeImporters.PingConsumers
{
    public static class SonarIndexDBImporterFactory
    {
        public static SonarIndexDBImporter CreateImporter(eSonarType sonarType)
        {
            if (sonarType == eSonarType.hd_active_sonar)
                return new SL2SidescanIndexDBImporter(sonarType);
            return new SonarIndexDBImporter(sonarType);
        }
    }
}
