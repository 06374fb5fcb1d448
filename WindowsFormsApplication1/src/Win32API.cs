/*
 * Copies raw bytes by pinning arrays and passing their addresses to the kernel32 RtlMoveMemory
 * function. The copy can run between two arrays or between an array and an int. The two-array
 * overloads all funnel into the five-argument one.
 */
using System;
using System.Runtime.InteropServices;

namespace WindowsFormsApplication1
{
    public class Win32API
    {
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", CharSet = CharSet.Ansi)]
        public static extern long CopyMemory(IntPtr dest, IntPtr source, int size);

        /// <summary>
        /// Copies count bytes from source, starting at SourceStart, into the local copy of dest and
        /// returns it widened to long. For example, bytes 01 00 00 00 with count 4 give 1 on
        /// little-endian Windows.
        /// </summary>
        public static long CopyMemoryEx(int dest, byte[] source, int SourceStart, int count)
        {
            IntPtr dst, src;
            unsafe
            {
                //获得缓存区域的地址
                void* pdest = &dest;

                //复制到固定块提升效率
                fixed (byte* pinnedSource = &(source[SourceStart]))
                {
                    void* psource = pinnedSource;

                    //两个指针转换为IntPtr类型
                    dst = (IntPtr)pdest;
                    src = (IntPtr)psource;

                    //调用API函数
                    CopyMemory(dst, src, count);
                    return dest;
                }
            }
        }

        /// <summary>
        /// Reverse direction: copies count bytes of the int dest into source, starting at
        /// SourceStart.
        /// </summary>
        public static long CopyMemoryEx(byte[] source, int SourceStart, int dest, int count)
        {
            IntPtr dst, src;
            unsafe
            {
                //获得缓存区域的地址
                void* pdest = &dest;

                //复制到固定块提升效率
                fixed (byte* pinnedSource = &(source[SourceStart]))
                {
                    void* psource = pinnedSource;

                    //两个指针转换为IntPtr类型
                    dst = (IntPtr)pdest;
                    src = (IntPtr)psource;

                    //调用API函数
                    return CopyMemory(src, dst, count);
                }
            }
        }

        public static long CopyMemoryEx(byte[] dest, byte[] source, int size)
        {
            return CopyMemoryEx(dest, 0, source, 0, size);
        }

        /// <summary>
        /// With SourceStart 4 and size 8, source[4..11] is copied into dest[0..7].
        /// </summary>
        public static long CopyMemoryEx(byte[] dest, byte[] source, int SourceStart, int size)
        {
            return CopyMemoryEx(dest, 0, source, SourceStart, size);
        }

        public static long CopyMemoryEx(byte[] dest, int DestStart, byte[] source, int SourceStart, int size)
        {
            IntPtr dst, src;
            unsafe
            {
                // Both arrays are pinned so the collector cannot move them during the native copy.
                // A start index outside an array, including 0 on an empty one, throws
                // IndexOutOfRangeException here.
                fixed (byte* pinnedDest = &(dest[DestStart]))
                fixed (byte* pinnedSource = &(source[SourceStart]))
                {
                    void* psource = pinnedSource;
                    void* pdest = pinnedDest;

                    //两个指针转换为IntPtr类型
                    dst = (IntPtr)pdest;
                    src = (IntPtr)psource;

                    //调用API函数
                    return CopyMemory(dst, src, size);
                }
            }
        }
    }
}
