/*
 * Native-compatible header holding eight UInt32 gray levels, eight interval bytes and a PixelArea2
 * region, laid out sequentially with 4-byte packing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Nova.LCT.CorrectionProtocol;

namespace MultiLayerCorrectionFileOperate
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct MultiLayerAreaCoefFileHeader
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public UInt32[] GrayScaleList;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] GrayIntervalList;
        public PixelArea2 PixelArea;
    }
}
