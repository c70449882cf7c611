/*
 * Declares contracts for Direct3D 11 scene parts that attach to a device, render and detach.
 */
namespace GalteZo.DirectX10
{
    public interface IDXAssetConsumer
    {
        void Detach();
    }

    public interface ISceneComponent
    {
        void Render();
        void Attach(SharpDX.Direct3D11.Device device);
        void Detach();
    }
}
