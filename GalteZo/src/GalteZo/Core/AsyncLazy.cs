using System;
using System.Threading.Tasks;

namespace GalteZo.Core
{
    /// <summary>
    /// Creates its value once, on a pool thread, on the first read of Value.
    /// </summary>
    public class AsyncLazy<T> : Lazy<Task<T>>
    {
        public AsyncLazy(Func<T> valueFactory) : base(() => Task.Run(valueFactory))
        {
        }
    }
}
