using System.Collections.Generic;

namespace GalteZo.DirectX10
{
    /// <summary>
    /// Knows every holder of Direct3D resources, so they can all be released at once (before a new
    /// sonar log is loaded and when the program closes).
    /// </summary>
    public class DXAssetManager
    {
        private static DXAssetManager _instance;

        public static DXAssetManager Instance => _instance ?? (_instance = new DXAssetManager());

        private readonly List<IDXAssetConsumer> _consumers = new List<IDXAssetConsumer>();

        public void register_asset_consumer(IDXAssetConsumer consumer)
        {
            if (!_consumers.Contains(consumer))
                _consumers.Add(consumer);
        }

        /// <summary>
        /// Detaches every registered consumer and forgets it.
        /// </summary>
        public void free_dx_assets()
        {
            foreach (var consumer in _consumers)
                consumer.Detach();
            _consumers.Clear();
        }
    }
}
