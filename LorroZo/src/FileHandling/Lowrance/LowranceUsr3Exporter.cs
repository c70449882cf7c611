/*
 * Holds an empty exporter class with no members or behaviour.
 */
namespace LorroZo.FileHandling.Lowrance
{
    class LowranceUsr3Exporter
    {
    }
}
