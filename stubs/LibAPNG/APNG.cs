// Stand-in for LibAPNG (APNG, Frame, the IHDR/acTL/fcTL chunks, BlendOps, DisposeOps), an animated-PNG reader that no
// registry serves. Called members only, written from APNGHelper and APNGFrame. It reads the PNG chunk stream: the
// default image is IHDR plus the IDAT chunks; each fcTL starts a frame whose data is the following IDAT or fdAT
// chunks. Frame.GetStream rebuilds a plain PNG of one frame (frame size in IHDR, fdAT turned into IDAT).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LibAPNG
{
    public enum BlendOps : byte
    {
        APNGBlendOpSource = 0,
        APNGBlendOpOver = 1
    }

    public enum DisposeOps : byte
    {
        APNGDisposeOpNone = 0,
        APNGDisposeOpBackground = 1,
        APNGDisposeOpPrevious = 2
    }

    public class IHDRChunk
    {
        internal IHDRChunk(byte[] data)
        {
            Data = data;
            Width = (int)Png.ReadUInt32(data, 0);
            Height = (int)Png.ReadUInt32(data, 4);
        }

        internal byte[] Data { get; }
        public int Width { get; }
        public int Height { get; }
    }

    public class acTLChunk
    {
        internal acTLChunk(byte[] data)
        {
            NumFrames = Png.ReadUInt32(data, 0);
            NumPlays = Png.ReadUInt32(data, 4);
        }

        public uint NumFrames { get; }
        /// <summary>0 means play forever.</summary>
        public uint NumPlays { get; }
    }

    public class fcTLChunk
    {
        internal fcTLChunk(byte[] data)
        {
            SequenceNumber = Png.ReadUInt32(data, 0);
            Width = Png.ReadUInt32(data, 4);
            Height = Png.ReadUInt32(data, 8);
            XOffset = Png.ReadUInt32(data, 12);
            YOffset = Png.ReadUInt32(data, 16);
            DelayNum = (ushort)((data[20] << 8) | data[21]);
            DelayDen = (ushort)((data[22] << 8) | data[23]);
            DisposeOp = (DisposeOps)data[24];
            BlendOp = (BlendOps)data[25];
        }

        public uint SequenceNumber { get; }
        public uint Width { get; }
        public uint Height { get; }
        public uint XOffset { get; }
        public uint YOffset { get; }
        public ushort DelayNum { get; }
        public ushort DelayDen { get; }
        public DisposeOps DisposeOp { get; }
        public BlendOps BlendOp { get; }
    }

    public class Frame
    {
        private readonly List<byte[]> _otherChunks;
        private readonly List<byte[]> _imageData = new List<byte[]>();

        internal Frame(IHDRChunk ihdr, List<byte[]> otherChunks, fcTLChunk fctl)
        {
            IHDRChunk = ihdr;
            _otherChunks = otherChunks;
            fcTLChunk = fctl;
        }

        public IHDRChunk IHDRChunk { get; }
        public fcTLChunk fcTLChunk { get; }

        internal void AddImageData(byte[] data)
        {
            _imageData.Add(data);
        }

        /// <summary>A plain PNG holding this frame alone.</summary>
        public MemoryStream GetStream()
        {
            var ms = new MemoryStream();
            ms.Write(Png.Signature, 0, Png.Signature.Length);

            var ihdr = (byte[])IHDRChunk.Data.Clone();
            if (fcTLChunk != null)
            {
                Png.WriteUInt32(ihdr, 0, fcTLChunk.Width);
                Png.WriteUInt32(ihdr, 4, fcTLChunk.Height);
            }
            Png.WriteChunk(ms, "IHDR", ihdr);
            foreach (var chunk in _otherChunks)
                ms.Write(chunk, 0, chunk.Length);
            foreach (var data in _imageData)
                Png.WriteChunk(ms, "IDAT", data);
            Png.WriteChunk(ms, "IEND", new byte[0]);
            ms.Position = 0;
            return ms;
        }
    }

    public class APNG : IDisposable
    {
        private readonly List<Frame> _frames = new List<Frame>();

        public APNG(string fileName, bool skipChecksum)
            : this(File.ReadAllBytes(fileName))
        {
        }

        private APNG(byte[] bytes)
        {
            for (var i = 0; i < Png.Signature.Length; i++)
            {
                if (bytes.Length < Png.Signature.Length || bytes[i] != Png.Signature[i])
                    throw new InvalidDataException("Not a PNG file.");
            }

            IHDRChunk ihdr = null;
            var otherChunks = new List<byte[]>();
            fcTLChunk pendingFcTL = null;
            Frame current = null;
            var seenIdat = false;

            var pos = Png.Signature.Length;
            while (pos + 8 <= bytes.Length)
            {
                var length = (int)Png.ReadUInt32(bytes, pos);
                var type = Encoding.ASCII.GetString(bytes, pos + 4, 4);
                if (pos + 12 + length > bytes.Length)
                    throw new InvalidDataException("Truncated PNG chunk " + type + ".");
                var data = new byte[length];
                Buffer.BlockCopy(bytes, pos + 8, data, 0, length);

                switch (type)
                {
                    case "IHDR":
                        ihdr = new IHDRChunk(data);
                        break;
                    case "acTL":
                        acTLChunk = new acTLChunk(data);
                        break;
                    case "fcTL":
                        pendingFcTL = new fcTLChunk(data);
                        if (seenIdat)
                        {
                            current = new Frame(ihdr, otherChunks, pendingFcTL);
                            _frames.Add(current);
                        }
                        break;
                    case "IDAT":
                        if (!seenIdat)
                        {
                            seenIdat = true;
                            DefaultImage = new Frame(ihdr, otherChunks, pendingFcTL);
                            if (pendingFcTL != null)
                                _frames.Add(DefaultImage);
                        }
                        DefaultImage.AddImageData(data);
                        break;
                    case "fdAT":
                        if (current != null && length >= 4)
                        {
                            var frameData = new byte[length - 4];
                            Buffer.BlockCopy(data, 4, frameData, 0, frameData.Length);
                            current.AddImageData(frameData);
                        }
                        break;
                    case "IEND":
                        pos = bytes.Length;
                        continue;
                    default:
                        // Ancillary chunks before the image data (palette, transparency, gamma ...) go with every frame.
                        if (!seenIdat)
                        {
                            var raw = new byte[length + 12];
                            Buffer.BlockCopy(bytes, pos, raw, 0, raw.Length);
                            otherChunks.Add(raw);
                        }
                        break;
                }
                pos += 12 + length;
            }

            if (ihdr == null || DefaultImage == null)
                throw new InvalidDataException("PNG file has no IHDR or IDAT chunk.");
        }

        public acTLChunk acTLChunk { get; }
        public bool IsSimplePNG => acTLChunk == null;
        public Frame DefaultImage { get; }
        public Frame[] Frames => _frames.ToArray();

        public void Dispose()
        {
            _frames.Clear();
        }
    }

    internal static class Png
    {
        internal static readonly byte[] Signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        private static readonly uint[] CrcTable = BuildCrcTable();

        internal static uint ReadUInt32(byte[] b, int offset)
        {
            return (uint)((b[offset] << 24) | (b[offset + 1] << 16) | (b[offset + 2] << 8) | b[offset + 3]);
        }

        internal static void WriteUInt32(byte[] b, int offset, uint value)
        {
            b[offset] = (byte)(value >> 24);
            b[offset + 1] = (byte)(value >> 16);
            b[offset + 2] = (byte)(value >> 8);
            b[offset + 3] = (byte)value;
        }

        internal static void WriteChunk(Stream s, string type, byte[] data)
        {
            var header = new byte[8];
            WriteUInt32(header, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, header, 4);
            s.Write(header, 0, 8);
            s.Write(data, 0, data.Length);

            var crc = 0xFFFFFFFFu;
            for (var i = 4; i < 8; i++)
                crc = CrcTable[(crc ^ header[i]) & 0xFF] ^ (crc >> 8);
            foreach (var d in data)
                crc = CrcTable[(crc ^ d) & 0xFF] ^ (crc >> 8);
            var crcBytes = new byte[4];
            WriteUInt32(crcBytes, 0, crc ^ 0xFFFFFFFFu);
            s.Write(crcBytes, 0, 4);
        }

        private static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }
}
