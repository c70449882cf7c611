/*
 * Callback type that receives a file_progress value during file work.
 */
namespace LorroZo.FileHandling.Utils
{
    public delegate void file_progress_callback(file_progress progress);
}
