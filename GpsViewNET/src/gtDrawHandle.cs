/*
 * Draws ellipses and rectangles into a memory device context, then copies a window of it onto the
 * target device context on Refresh. SetHDC must come first, because it creates the memory context
 * that is compatible with the target. The drawing calls do nothing while m_back_bm is 0. With a
 * back bitmap, Refresh blits using the draw area from SetDrawArea and the source offset from
 * MoveBitmap, so both must be set first. Pens, brushes, the draw area and the offset are
 * reference-counted objects. Each setter takes a reference on the new object before releasing the
 * old one.
 */
using System;


namespace GpsViewNET
{
    internal partial class gtDrawHandle : gtObject
    {
        /// <summary>
        /// Target context that Refresh paints onto; SetHDC and ReleaseHDC change only this one.
        /// </summary>
        private int m_hdc;
        /// <summary>
        /// Memory context all drawing goes to; it is created once and kept across ReleaseHDC.
        /// </summary>
        private int m_back_hdc;
        /// <summary>
        /// Back bitmap handle; while it is 0, drawing is skipped and Refresh takes the empty path.
        /// </summary>
        private int m_back_bm;
        private int m_org_bm;

        private gtWindow m_drawarea;
        /// <summary>
        /// Source point in the back context that becomes the draw area's top-left.
        /// </summary>
        private gtPoint m_offset;

        public void SetDrawArea(gtWindow drawarea)
        {
            if (drawarea != null)
            {
                drawarea.AddReference();
            }

            if (m_drawarea != null)
            {
                if (m_drawarea.ReleaseObject() == 0)
                {
                    m_drawarea.__dtor();
                }

                m_drawarea = null;
            }

            m_drawarea = drawarea;
        }


        public void Refresh()
        {
            if (m_err_num != 0)
            {
                m_clear_err0();
            }

            if (m_back_bm != 0)
            {
                m_draw_bitmap();
            }
            else
            {
                m_draw_empty();
            }
        }


        public void MoveBitmap(gtPoint offset)
        {
            if (offset != null)
            {
                offset.AddReference();
            }

            if (m_offset != null)
            {
                if (m_offset.ReleaseObject() == 0)
                {
                    m_offset.__dtor();
                }

                m_offset = null;
            }

            m_offset = offset;
        }

        public void DrawEllipse(gtPoint upper_left, gtPoint lower_right, gtPen __unnamed002,
            gtBrush __unnamed003)
        {
            if (m_back_bm != 0)
            {
                int pen_width = __unnamed002.GetWidth();
                int bottom;
                int y;
                int top;
                int x = upper_left.GetX();
                top = upper_left.GetY();
                // The lower-right corner is inclusive, but GDI excludes the right and bottom
                // edges, so both get +1.
                y = lower_right.GetX() + 1;
                bottom = lower_right.GetY() + 1;
                int pen;
                int prev_pen;
                int brush;
                int prev_brush;
                int x_width = y - x;
                // Pen width is capped at half the box size on each axis so the stroke cannot cover
                // the shape twice over.
                if (x_width < pen_width * 2)
                {
                    pen_width = x_width / 2;
                }

                int y_width = bottom - top;
                if (y_width < pen_width * 2)
                {
                    pen_width = y_width / 2;
                }

                // The box is shrunk by half the pen width because GDI centres the stroke on the
                // edge. For corners (0,0) and (9,9) with pen 8, the width is 10, so the pen drops
                // to 5 and the box becomes 2..8.
                int half_w = pen_width / 2;
                x = half_w + x;
                top = half_w + top;
                y = y - half_w;
                bottom = bottom - half_w;

                // COLORREF layout 0x00BBGGRR.
                uint pen_col = ((uint) (byte) __unnamed002.GetBlue() << 8 |
                                (byte) __unnamed002.GetGreen()) << 8 |
                               (byte) __unnamed002.GetRed();

                uint brush_col = ((uint) (byte) __unnamed003.GetBlue() << 8 |
                                  (byte) __unnamed003.GetGreen()) << 8 |
                                 (byte) __unnamed003.GetRed();

                // A transparent brush selects the stock null brush, so only the outline is drawn.
                if (__unnamed003.GetTransparent())
                {
                    brush = Module.GetStockObject((int) gt_stock_object.NULL_BRUSH);
                }
                else
                {
                    brush = Module.CreateSolidBrush(brush_col);
                }

                pen = Module.CreatePen((int) gtPen.pen_style.SOLID, pen_width, pen_col);
                prev_pen = Module.SelectObject(m_back_hdc, pen);
                prev_brush = Module.SelectObject(m_back_hdc, brush);


                Module.Ellipse(m_back_hdc, x, top, y, bottom);


                // The previous objects are selected back before the pen and brush are deleted,
                // since GDI objects still selected into a context must not be deleted.
                Module.SelectObject(m_back_hdc, prev_brush);
                Module.SelectObject(m_back_hdc, prev_pen);
                Module.DeleteObject(pen);
                Module.DeleteObject(brush);
            }
        }

        public void DrawRectangle(gtPoint upper_left, gtPoint lower_right, gtPen __unnamed002,
            gtBrush __unnamed003)
        {
            if (m_back_bm != 0)
            {
                int pen_width = __unnamed002.GetWidth();
                int bottom;
                int y;
                int top;
                int x = upper_left.GetX();
                top = upper_left.GetY();
                y = lower_right.GetX() + 1;
                bottom = lower_right.GetY() + 1;
                int pen;
                int prev_pen;
                int brush;
                int prev_brush;
                int x_width = y - x;
                if (x_width < pen_width * 2)
                {
                    pen_width = x_width / 2;
                }

                int y_width = bottom - top;
                if (y_width < pen_width * 2)
                {
                    pen_width = y_width / 2;
                }

                int half_w = pen_width / 2;
                x = half_w + x;
                top = half_w + top;
                y = y - half_w;
                bottom = bottom - half_w;

                uint pen_col = ((uint) (byte) __unnamed002.GetBlue() << 8 |
                                (byte) __unnamed002.GetGreen()) << 8 |
                               (byte) __unnamed002.GetRed();

                pen = Module.CreatePen((int) gtPen.pen_style.SOLID, pen_width, pen_col);

                // Unlike DrawEllipse, a null brush here is accepted and means no fill.
                if (__unnamed003 == null || __unnamed003.GetTransparent())
                {
                    brush = Module.GetStockObject((int) gt_stock_object.NULL_BRUSH);
                }
                else
                {
                    uint brush_col = ((uint) (byte) __unnamed003.GetBlue() << 8 |
                                      (byte) __unnamed003.GetGreen()) << 8 |
                                     (byte) __unnamed003.GetRed();

                    brush = Module.CreateSolidBrush(brush_col);
                }

                prev_pen = Module.SelectObject(m_back_hdc, pen);
                prev_brush = Module.SelectObject(m_back_hdc, brush);

                Module.Rectangle(m_back_hdc, x, top, y, bottom);


                Module.SelectObject(m_back_hdc, prev_brush);
                Module.SelectObject(m_back_hdc, prev_pen);
                Module.DeleteObject(pen);
                Module.DeleteObject(brush);
            }
        }

        public int GetColorDepth()
        {
            int depth = 24;
            if (m_back_hdc != 0)
            {
                int bits_in_plane =
                    Module.GetDeviceCaps(m_back_hdc, (int) gt_device_caps.BITSPIXEL);

                // Depth is planes times bits per pixel; only 16 and 24 are kept, so a 32-bit
                // display reports 24. Without a back context the result is also 24.
                depth = Module.GetDeviceCaps(m_back_hdc, (int) gt_device_caps.PLANES) *
                        bits_in_plane;


                switch (depth)
                {
                    case 16:
                    case 24:
                        break;
                    default:
                        depth = 24;
                        break;
                }
            }

            return depth;
        }

        public void SetHDC(int hdc)
        {
            m_hdc = hdc;

            // The memory context is made only on the first call; if creation fails it stays 0 and
            // the next call tries again.
            if (m_back_hdc == 0)
            {
                m_back_hdc =
                    Module.CreateCompatibleDC(m_hdc);

                if (m_back_hdc == 0)
                {
                    Module.GetLastError();
                }
            }
        }

        public void ReleaseHDC()
        {
            m_hdc = 0;
        }

        public unsafe byte* GetStreamBuffer()
        {
            return null;
        }

        private void m_draw_bitmap()
        {
            int top;
            int left = m_drawarea.GetLeft();
            top = m_drawarea.GetTop();


            // Width and height come from the inclusive edges, so a left of 10 and a right of 109
            // copy 100 pixels, taken from m_offset in the back context.
            Module.BitBlt(m_hdc, left, top,
                m_drawarea.GetRight() + (1 - left), m_drawarea.GetBottom() + (1 - top),
                m_back_hdc, m_offset.GetX(), m_offset.GetY(), (uint) gt_raster_operations.SRCCOPY);
        }

        public void __dtor()
        {
            GC.SuppressFinalize(this);
            typeof(object).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
        }
    }
}
