/*
 * Reports whether the best Direct3D adapter found supports at least the given Direct3D 11 feature
 * level, and returns false when no adapter is found.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.WPF;

namespace GalteZo.WPF
{
    public class TestFeatureLevel
    {
        public static bool CheckFeatureLevel(FeatureLevel minimum_level)
        {
            using (DisposeGroup dispose_group = new DisposeGroup())
            {
                Adapter adapter = DeviceUtil.GetBestAdapter(dispose_group);
                if (adapter != null)
                {
                    // FeatureLevel values rise with each newer level, so >= accepts the same or a
                    // newer level.
                    if (SharpDX.Direct3D11.Device.GetSupportedFeatureLevel(adapter) >= minimum_level)
                        return true;
                }
            }
            return false;
        }

    }
}
