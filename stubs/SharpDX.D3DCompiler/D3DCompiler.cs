// Stand-in for SharpDX.D3DCompiler (ShaderBytecode, ShaderSignature, ShaderFlags, EffectFlags): no shader compiler here, so Compile throws.
using System;

namespace SharpDX.D3DCompiler
{
    [Flags]
    public enum ShaderFlags
    {
        None = 0
    }

    [Flags]
    public enum EffectFlags
    {
        None = 0
    }

    public class ShaderBytecode : IDisposable
    {
        private readonly byte[] _data;

        private ShaderBytecode(byte[] data)
        {
            _data = data;
        }

        /// <summary>Fails as on a machine without Direct3D: the shader compiler (d3dcompiler_47) is not there.</summary>
        public static ShaderBytecode Compile(string shaderSource, string entryPoint, string profile,
            ShaderFlags shaderFlags = ShaderFlags.None, EffectFlags effectFlags = EffectFlags.None)
        {
            // This stub always throws, whatever the source; SharpDX's Compile runs the Direct3D
            // shader compiler and returns the compiled bytecode.
            throw new NotSupportedException(
                "The Direct3D shader compiler is not available on this machine: cannot compile " + entryPoint + " (" + profile + ").");
        }

        public static implicit operator byte[](ShaderBytecode bytecode) => bytecode?._data;

        public void Dispose()
        {
        }
    }

    public class ShaderSignature : IDisposable
    {
        private readonly byte[] _data;

        private ShaderSignature(byte[] data)
        {
            _data = data;
        }

        public static ShaderSignature GetInputSignature(byte[] shaderBytecode)
        {
            // This stub always throws; SharpDX reads the input signature out of the given
            // bytecode.
            throw new NotSupportedException(
                "The Direct3D shader compiler is not available on this machine: cannot read an input signature.");
        }

        public static implicit operator byte[](ShaderSignature signature) => signature?._data;

        public void Dispose()
        {
        }
    }
}
