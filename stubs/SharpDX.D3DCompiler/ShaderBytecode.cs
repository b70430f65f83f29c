// Stand-in for SharpDX.D3DCompiler's ShaderBytecode and CompilationResult (the HLSL compiler,
// d3dcompiler_47.dll, is Windows-only). Compile fails on this machine like the real one does
// without the native compiler; a bytecode made from bytes hands them on unchanged.
using System;

namespace SharpDX.D3DCompiler
{
    public class ShaderBytecode : IDisposable
    {
        private byte[] m_Data;

        public ShaderBytecode(byte[] data)
        {
            m_Data = data;
        }

        public byte[] Data { get { return m_Data; } }

        public static CompilationResult Compile(string shaderSource, string entryPoint, string profile)
        {
            throw new DllNotFoundException("d3dcompiler_47.dll: the HLSL compiler is only on Windows (" + entryPoint + ", " + profile + ")");
        }

        public static implicit operator byte[](ShaderBytecode shaderBytecode)
        {
            return shaderBytecode?.m_Data;
        }

        public void Dispose()
        {
            m_Data = null;
        }
    }

    public class CompilationResult : IDisposable
    {
        public CompilationResult(ShaderBytecode bytecode, string message)
        {
            Bytecode = bytecode;
            Message = message;
        }

        public ShaderBytecode Bytecode { get; private set; }
        public string Message { get; private set; }

        public static implicit operator ShaderBytecode(CompilationResult result)
        {
            return result?.Bytecode;
        }

        public void Dispose()
        {
            Bytecode?.Dispose();
        }
    }
}
