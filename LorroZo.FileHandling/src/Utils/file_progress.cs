/*
 * Pairs a task name with a percentage value.
 */
namespace LorroZo.FileHandling.Utils
{
    public class file_progress
    {
        public string task_name { get; set; }
        public double task_percent { get; set; }

    }
}
