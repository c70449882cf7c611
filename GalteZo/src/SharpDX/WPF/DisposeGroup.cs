/*
 * Collects disposables, skipping nulls, and disposes them in the order they were added. The
 * generic Add returns its argument, so creating an object and registering it fit in one
 * expression.
 */
namespace SharpDX.WPF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class DisposeGroup : IDisposable
    {
        public void Dispose()
        {
            for (int i = 0; i < m_list.Count; i++ )
            {
                m_list[i].Dispose();
            }
            m_list = null;
        }

        List<IDisposable> m_list = new List<IDisposable>();

        public void Add(params IDisposable[] objects)
        {
            m_list.AddRange(objects.Where(o => o != null));
        }

        public T Add<T>(T ob)
            where T : IDisposable
        {
            if (ob != null)
                m_list.Add(ob);

            return ob;
        }
    }
}
