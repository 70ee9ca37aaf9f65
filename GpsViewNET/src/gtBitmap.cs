/*
 * Clears and describes a device-independent bitmap kept in one memory block at m_pDIB: a
 * BITMAPINFOHEADER, then a palette, then the pixel bytes. Width, height, bit depth, image size and
 * palette count are read straight from fixed offsets of that header. Clear fills the pixel area
 * with the background brush colour, packed for the header's bit depth. After Close, m_pDIB is
 * null, so the getters return 0 or null and IsInside returns false.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsViewNET
{
    internal class gtBitmap : gtObject
    {
        /// <summary>
        /// Start of the block; the header at offset 0 stores its own size, which GetImage uses to
        /// find the palette.
        /// </summary>
        private unsafe sbyte* m_pDIB;
        /// <summary>
        /// Bytes per row as returned by GetWidthBytes; Clear multiplies it by the height to size
        /// the pixel area.
        /// </summary>
        private int m_width_bytes;
        private gtBrush m_background;
        private gt_trans_color m_trans_color;

        public override unsafe void Close()
        {
            // Pending error state is cleared before the block is released.
            if (m_err_num != 0)
            {
                m_clear_err0();
            }

            Module.delete((void*) m_pDIB);
            // Nulled so later getters see no bitmap, not a freed block.
            m_pDIB = null;
        }

        public unsafe void Clear()
        {
            int* pDIB_dword = (int*) GetImage();

            // biBitCount, the 16-bit field at offset 14 of BITMAPINFOHEADER.
            int biBitCount = *(ushort*) ((nint) GetBitmapInfo() + 14);


            uint red_color = (uint) m_background.GetRed();
            uint green_color = (uint) m_background.GetGreen();
            uint blue_color = (uint) m_background.GetBlue();

            // Three dwords written in turn lay down 12 bytes, read in memory order as B G R B, G R
            // B G, R B G R: four 24-bit pixels in Windows BGR byte order.
            uint buff32c3 = blue_color << 24 | red_color << 16 | green_color << 8 | blue_color;
            uint buff32c2 = green_color << 24 | blue_color << 16 | red_color << 8 | green_color;
            uint buff32c1 = red_color << 24 | green_color << 16 | blue_color << 8 | red_color;
            // Packs to 5-5-5 by keeping the top five bits of each channel; red 255 gives 0xF8 << 7
            // = 0x7C00.
            var red = (ushort) ((red_color & 0xf8) << 7);
            var green = (ushort) ((green_color & 0xf8) << 2);
            var blue = (ushort) ((blue_color >> 3) & 0x1f);

            ushort buff16 = (ushort) (red | green | blue);
            // The 16-bit pixel is doubled so each dword write sets two pixels.
            uint buff32e = (uint) buff16 << 16 | buff16;

            switch (biBitCount)
            {
                case 16:
                {
                    int n_count4 = GetWidthBytes() * GetHeight() / 4;
                    if (0 < n_count4)
                    {
                        uint count4 = (uint) n_count4;
                        do
                        {
                            *(uint*) pDIB_dword =
                                buff32e;

                            pDIB_dword += 1;

                            count4 = count4 - 1;
                        } while (0 < count4);
                    }
                }
                    break;
                case 24:
                {
                    // One pass covers 12 bytes; a row pitch of 60 bytes and a height of 10 give
                    // 600 / 12 = 50 passes, or 200 pixels. Any remainder under 12 bytes is left as
                    // is.
                    int n = GetWidthBytes() * GetHeight() / 12;
                    if (0 < n)
                    {
                        uint count12 = (uint) n;
                        do
                        {
                            *(uint*) pDIB_dword =
                                buff32c3;

                            pDIB_dword += 1;

                            *(uint*) pDIB_dword =
                                buff32c2;

                            pDIB_dword += 1;

                            *(uint*) pDIB_dword =
                                buff32c1;

                            pDIB_dword += 1;

                            count12 = count12 - 1;
                        } while (0 < count12);
                    }
                }
                    break;
                // Any other depth gets every bit set, whatever the background colour.
                default:
                {
                    int n_count4 =
                        GetWidthBytes() * GetHeight() / 4;
                    if (0 < n_count4)
                    {
                        uint count4 = (uint) n_count4;
                        do
                        {
                            *(int*) pDIB_dword = -1;

                            pDIB_dword += 1;

                            count4 = count4 - 1;
                        } while (0 < count4);
                    }
                }
                    break;
            }
        }

        public unsafe int GetWidth()
        {
            if (m_pDIB != null)
            {
                // biWidth at offset 4.
                return *(int*) ((nint) GetBitmapInfo() + 4);
            }

            return 0;
        }

        public unsafe int GetHeight()
        {
            if (m_pDIB != null)
            {
                // biHeight at offset 8; a top-down DIB stores a negative value here.
                return *(int*) ((nint) GetBitmapInfo() + 8);
            }

            return 0;
        }

        public int GetWidthBytes()
        {
            return m_width_bytes;
        }

        public void SetBackground(gtBrush v)
        {
            // A null brush is ignored and the current background stays.
            if (v != null)
            {
                // The new brush gains its reference before the old one is released, so passing the
                // current brush again does not destroy it.
                v.AddReference();

                if (m_background != null)
                {
                    if (m_background.ReleaseObject() == 0)
                    {
                        m_background.__dtor();
                    }

                    m_background = null;
                }

                m_background = v;
            }
        }

        /// <summary>
        /// Hands out an added reference, which the caller must release.
        /// </summary>
        public gtBrush GetBackground()
        {
            if (m_background != null)
            {
                m_background.AddReference();
            }

            return m_background;
        }

        public unsafe void* GetDIB()
        {
            return m_pDIB;
        }

        public unsafe BITMAPINFO* GetBitmapInfo()
        {
            return (BITMAPINFO*) m_pDIB;
        }

        public unsafe byte* GetImage()
        {
            if (m_pDIB != null)
            {
                BITMAPINFO* biHeader = GetBitmapInfo();

                // Pixels start after the header, whose size is the dword at offset 0, and after
                // the palette.
                return (byte*) (GetPaletteSize() + (nint) m_pDIB + *(int*) biHeader);
            }


            return null;
        }

        public unsafe int GetPaletteSize()
        {
            if (m_pDIB == null)
            {
                return 0;
            }

            // biClrUsed at offset 32, times 4 bytes per RGBQUAD entry.
            return *(int*) ((nint) m_pDIB + 32) << 2;
        }

        public unsafe int GetImageSize()
        {
            if (m_pDIB == null)
            {
                return 0;
            }

            // biSizeImage at offset 20.
            return *(int*) ((nint) m_pDIB + 20);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsInside(int x, int y)
        {
            if (m_pDIB == null)
            {
                return false;
            }

            int res;

            var bm = (BITMAPINFOHEADER*) m_pDIB;
            // Accepts 0 <= x < width and 0 <= y < height; with a negative (top-down) height no
            // point is inside.
            if ((0 <= y) && (y < *(int*) ((nint) bm + 8)) && (0 <= x))
            {
                res = x < *(int*) ((nint) bm + 4) ? 1 : 0;
            }
            else
            {
                res = 0;
            }

            return (byte) res != 0;
        }

        public void __dtor()
        {
            // Finalization is suppressed first, then the object's finalizer is run now through
            // reflection; ReleaseObject callers use this when the count reaches zero.
            GC.SuppressFinalize(this);
            typeof(object).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
        }
    }
}
