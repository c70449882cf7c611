namespace SharpDX.WPF
{
    using SharpDX.DXGI;

    public static class DeviceUtil
    {
        /// <summary>
        /// The adapter with the most dedicated video memory, or null when there is none. The
        /// factory and the adapters are added to the group, which disposes them.
        /// </summary>
        public static Adapter GetBestAdapter(DisposeGroup dispose_group)
        {
            Factory1 factory = dispose_group.Add(new Factory1());
            Adapter best = null;
            long best_memory = -1;
            for (int i = 0; i < factory.GetAdapterCount(); i++)
            {
                Adapter adapter = dispose_group.Add(factory.GetAdapter(i));
                long memory = (long)adapter.Description.DedicatedVideoMemory;
                if (memory > best_memory)
                {
                    best = adapter;
                    best_memory = memory;
                }
            }
            return best;
        }
    }
}
