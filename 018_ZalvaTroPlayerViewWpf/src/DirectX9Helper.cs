using System;

namespace ZalvaTro.PlayerViewWpf
{
    /// <summary>
    /// Stand-in for the native Direct3D 9 helper the shared-texture renderers use to open a render
    /// target shared by the movie or TV COM server and expose its back buffer to a D3DImage (the
    /// helper is in no part of the tree). A device: plain stand-in. There is no Direct3D device
    /// here, so no shared render target can be created and the renderers report that failure.
    /// </summary>
    public sealed class DirectX9Helper : IDisposable
    {
        private bool _initialized;

        public void Initialize()
        {
            _initialized = true;
        }

        /// <summary>
        /// Opens the shared texture <paramref name="sharedHandle"/> as render target
        /// <paramref name="index"/> and writes the address of its back-buffer surface to
        /// <paramref name="backbufferAddress"/>. Returns false when that is not possible.
        /// </summary>
        public unsafe bool CreateSharedRenderTarget(uint index, uint width, uint height, uint d3dFormat, int pitch,
            uint hwnd, ulong sharedHandle, ulong* backbufferAddress)
        {
            if (!_initialized)
                throw new InvalidOperationException("DirectX9Helper: Initialize was not called.");
            *backbufferAddress = 0;
            return false;
        }

        public void ReleaseImageBackBuffers()
        {
        }

        public void Dispose()
        {
            _initialized = false;
        }
    }
}
