/*
 * Declares an empty exporter class that has only a parameterless constructor.
 */
namespace LorroZo.FileHandling.Lowrance
{
    class LowranceUsr3Exporter
    {
        public LowranceUsr3Exporter() { }
    }
}
