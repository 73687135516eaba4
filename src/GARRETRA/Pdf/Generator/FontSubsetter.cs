/*
 * Subsets a TrueType font or collection file down to a given set of glyph indices by calling
 * CreateFontPackage in the Windows fontsub.dll. It falls back to the unchanged file bytes when
 * subsetting is not allowed or the native call returns an error. The keep list and the font bytes
 * are copied into HGlobal memory for the call. The native side allocates its output through the
 * Alloc, Realloc and Free callbacks, which also use HGlobal memory, so the finally block can
 * release all three buffers with FreeHGlobal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace GARRETRA.Pdf.Generator
{
    internal static class FontSubsetter
    {
        private static class NativeMethods
        {
            [DllImport("fontsub.dll", EntryPoint = "CreateFontPackage", CallingConvention = CallingConvention.Cdecl)]
            public static extern int CreateFontPackage(IntPtr puchSrcBuffer, uint ulSrcBufferSize,
                ref IntPtr ppuchFontPackageBuffer, ref uint pulFontPackageBufferSize, ref uint pulBytesWritten,
                ushort usFlag,
                ushort usTTCIndex, ushort usSubsetFormat, ushort usSubsetLanguage, ushort usSubsetPlatform,
                ushort usSubsetEncoding, IntPtr pusSubsetKeepList, ushort usSubsetListCount,
                AllocDelegate lpfnAllocate, ReAllocDelegate lpfnReAllocate, FreeDelegate lpfnFree, IntPtr lpVReserved);
        }

        private const ushort TTFCFP_SUBSET = 0;
        private const ushort TTFCFP_MS_PLATFORMID = 3; // Microsoft platform
        private const ushort TTFCFP_DONT_CARE = 0xFFFF; // Ignored for Subset Format, Language, and SubsetEncoding
        private const ushort TTFCFP_FLAGS_SUBSET = 0x0001; // Subset the font
        private const ushort TTFCFP_FLAGS_TTC = 0x0004;
        private const ushort TTFCFP_FLAGS_GLYPHLIST = 0x0008;

        public static byte[] CreateFontPackage(string fontFile, List<short> keepList, bool isTtc, ushort ttcIndex,
            bool canSubset)
        {
            IntPtr srcBufferPointer = IntPtr.Zero;
            IntPtr subsetBufferPointer = IntPtr.Zero;
            IntPtr keepListPtr = IntPtr.Zero;
            try
            {
                // The keep list holds 16-bit glyph indices, hence two bytes per entry;
                // Marshal.Copy counts in elements, not bytes.
                keepListPtr = Marshal.AllocHGlobal(keepList.Count*2);
                Marshal.Copy(keepList.ToArray(), 0, keepListPtr, keepList.Count);

                subsetBufferPointer = IntPtr.Zero;
                byte[] fontFileData = File.ReadAllBytes(fontFile);
                srcBufferPointer = Marshal.AllocHGlobal(fontFileData.Length);
                Marshal.Copy(fontFileData, 0, srcBufferPointer, fontFileData.Length);

                // When the font forbids subsetting, the unchanged file is returned, and the
                // buffers already allocated are still freed in the finally block.
                if (!canSubset) //Can't subset
                    return fontFileData;

                uint bufferSize = 0;
                uint bytesWritten = 0;
                // GLYPHLIST tells the native call that the keep list holds glyph indices rather
                // than character codes. For a collection, the TTC flag and ttcIndex pick the face;
                // otherwise index 0 is passed.
                ushort flags = TTFCFP_FLAGS_SUBSET | TTFCFP_FLAGS_GLYPHLIST;
                if (isTtc)
                    flags |= TTFCFP_FLAGS_TTC;
                // Any non-zero return is an error code, and in that case the whole file is
                // returned instead of a subset.
                if (
                    NativeMethods.CreateFontPackage(srcBufferPointer, (uint) fontFileData.Length, ref subsetBufferPointer,
                        ref bufferSize, ref bytesWritten,
                        flags, isTtc ? ttcIndex : (ushort) 0, TTFCFP_SUBSET, TTFCFP_SUBSET, TTFCFP_MS_PLATFORMID,
                        TTFCFP_DONT_CARE, keepListPtr, (ushort) keepList.Count,
                        Alloc, Realloc, Free, IntPtr.Zero) != 0)
                    return fontFileData;

                // The copy is bounded by bytesWritten, not by the size of the native buffer.
                var data = new byte[bytesWritten];
                Marshal.Copy(subsetBufferPointer, data, 0, (int) bytesWritten);
                return data;
            }
            finally
            {
                Marshal.FreeHGlobal(srcBufferPointer);
                Marshal.FreeHGlobal(subsetBufferPointer);
                Marshal.FreeHGlobal(keepListPtr);
            }
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr AllocDelegate(int size);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void FreeDelegate(IntPtr mem);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr ReAllocDelegate(IntPtr mem, int size);

        private static IntPtr Realloc(IntPtr mem, int len)
        {
            // A zero pointer gets a fresh allocation, as C realloc does with a null block.
            if (mem == IntPtr.Zero)
                return Marshal.AllocHGlobal(new IntPtr(len));
            return Marshal.ReAllocHGlobal(mem, new IntPtr(len));
        }

        private static IntPtr Alloc(int len)
        {
            
            return Marshal.AllocHGlobal(len);
        }

        private static void Free(IntPtr mem)
        {
            Marshal.FreeHGlobal(mem);
        }
    }
}
