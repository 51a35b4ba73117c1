/*
 * Draws solid shapes into a raw buffer of 32-bit pixels, described by a width, a height, a byte
 * stride and a base address, and writes each pixel as one Int32 color through unsafe pointers.
 * Every drawing method clips to the bitmap bounds before it writes, so a shape partly outside the
 * bitmap is cut and one wholly outside is skipped. Horizontal and vertical lines up to three
 * pixels thick, measured after clipping, are drawn by direct loops. Thicker lines go to
 * DrawRectangle, which fills one row and then copies it to the rest. The four arrowhead methods
 * draw right triangles that widen by one pixel per row away from the tip, and the buffer must stay
 * valid and writable for the whole of each call.
 */
using System;
using System.Windows;

using Zenbera.Shared;

namespace Zenbera.Views
{
    public class WriteableBitmapRef
    {
        public readonly Int32 PixelWidth;
        public readonly Int32 PixelHeight;
        /// <summary>
        /// Byte distance between the starts of consecutive rows; every row address is computed as
        /// BackBuffer + y * BackBufferStride.
        /// </summary>
        public readonly Int32 BackBufferStride;
        /// <summary>
        /// Address of the first byte of row 0; pixels are written from here as 4-byte Int32 values.
        /// </summary>
        public readonly nint BackBuffer;
        public WriteableBitmapRef(Int32 pixelWidth, Int32 pixelHeight, Int32 backBufferStride, nint backBuffer)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            BackBufferStride = backBufferStride;
            BackBuffer = backBuffer;
        }
        public void DrawHorizontalLine(Int32 startX, Int32 finishX, Int32 y, Int32 color) => DrawHorizontalLine(startX, finishX, y, color, 1);
        public unsafe void DrawHorizontalLine(Int32 startX, Int32 finishX, Int32 y, Int32 color, Int32 thickness)
        {
            // The line covers rows y through y + thickness - 1, clipped to the bitmap; for
            // example, y = -1 with thickness 3 gives top 0 and bottom 1, so two rows are drawn.
            Int32 top = Math.Max(0, y);
            Int32 bottom = Math.Min(PixelHeight - 1, y + thickness - 1);
            Int32 thicknessCheck = bottom - top + 1;
            // A line with nothing left after clipping, or with thickness below 1, draws nothing;
            // more than three rows are drawn as a rectangle fill instead.
            if (thicknessCheck < 1)
                return;
            else if (thicknessCheck > 3)
            {
                DrawRectangle(startX, finishX, top, bottom, color);

                return;
            }

            // On this path the endpoints may come in either order.
            if (startX > finishX)
            {
                Int32 tmp = finishX;
                finishX = startX;
                startX = tmp;
            }

            // If the whole line lies off one side, startX ends up above finishX after clipping and
            // the inner loop never runs.
            startX = Math.Max(0, startX);
            finishX = Math.Min(PixelWidth - 1, finishX);

            for (Int32 yi = top; yi <= bottom; ++yi)
            {
                // The row start is found through the byte stride and then indexed in 4-byte
                // pixels.
                Int32* destPixelRow = (Int32*)(BackBuffer + yi * BackBufferStride);
                for (Int32 xi = startX; xi <= finishX; ++xi)
                    destPixelRow[xi] = color;
            }
        }

        public void DrawVerticalLine(Int32 startY, Int32 finishY, Int32 x, Int32 color) => DrawVerticalLine(startY, finishY, x, color, 1);
        public unsafe void DrawVerticalLine(Int32 startY, Int32 finishY, Int32 x, Int32 color, Int32 thickness)
        {
            // Columns x through x + thickness - 1 are clipped first, so clipping can decide the
            // path: x = PixelWidth - 2 with thickness 5 leaves two columns and uses case 2 rather
            // than DrawRectangle.
            Int32 left = Math.Max(0, x);
            Int32 right = Math.Min(PixelWidth - 1, x + thickness - 1);
            Int32 thicknessCheck = right - left + 1;
            if (thicknessCheck < 1)
                return;
            else if (thicknessCheck > 3)
            {
                DrawRectangle(left, right, startY, finishY, color);
                return;
            }

            if (startY > finishY)
            {
                Int32 tmp = finishY;
                finishY = startY;
                startY = tmp;
            }

            startY = Math.Max(0, startY);
            finishY = Math.Min(PixelHeight - 1, finishY);

            // Points at the leftmost clipped column of the first row; each loop moves it down one
            // row by adding the stride.
            byte* destRow = (byte*)(BackBuffer + startY * BackBufferStride + 4 * left);

            // The width here is 1, 2 or 3; the default branch covers 3, the only value the checks
            // above leave.
            switch (thicknessCheck)
            {
                case 1:
                    for (Int32 yi = startY; yi <= finishY; ++yi)
                    {
                        *(Int32*)destRow = color;
                        destRow += BackBufferStride;
                    }
                    break;
                case 2:
                    for (Int32 yi = startY; yi <= finishY; ++yi)
                    {
                        Int32* destPixel = (Int32*)destRow;
                        *destPixel = color;
                        *(destPixel + 1) = color;
                        destRow += BackBufferStride;
                    }
                    break;
                default:
                    for (Int32 yi = startY; yi <= finishY; ++yi)
                    {
                        Int32* destPixel = (Int32*)destRow;
                        *destPixel = color;
                        *(destPixel + 1) = color;
                        *(destPixel + 2) = color;
                        destRow += BackBufferStride;
                    }
                    break;
            }
        }
        /// <summary>
        /// Right and Bottom are treated as the inclusive last column and last row.
        /// </summary>
        public void DrawRectangle(IntRect rect, Int32 color) => DrawRectangle(rect.Left, rect.Right, rect.Top, rect.Bottom, color);
        /// <summary>
        /// Bounds are inclusive at both ends; a rectangle that is empty, or lies wholly off the
        /// bitmap, returns before any write.
        /// </summary>
        public unsafe void DrawRectangle(Int32 startX, Int32 finishX, Int32 startY, Int32 finishY, Int32 color)
        {
            startX = Math.Max(0, startX);
            finishX = Math.Min(PixelWidth - 1, finishX);
            startY = Math.Max(0, startY);
            finishY = Math.Min(PixelHeight - 1, finishY);
            if ((finishX < startX) || (finishY < startY))
                return;

            // Width of one row in bytes; for example, columns 2 through 5 give 4 * 4 = 16.
            Int32 bytesPerRow = 4 * (finishX - startX + 1);

            byte* g_Buffer = (byte*)BackBuffer;
            var stride = BackBufferStride;
            // Start of the clipped span in the first row; it is the copy source for every later
            // row, so the first row must be filled before the copies run.
            byte* destRow = g_Buffer + startY * stride + 4 * startX;

            // Fill the first destination row with the color.
            Int32* destPixelRow = (Int32*)(BackBuffer + startY * BackBufferStride);
            for (Int32 xi = startX; xi <= finishX; ++xi)
                destPixelRow[xi] = color;

            // Copy the filled first row to the remaining rows.
            for (Int32 yi = startY + 1; yi <= finishY; ++yi)
                NativeMethods.memcpy(g_Buffer + yi * stride + 4 * startX, destRow, bytesPerRow);
        }

        /// <summary>
        /// Draws numRows rows upward from the tip (y decreasing), and row k above the tip covers
        /// columns tipX - k through tipX; for example, numRows 3 with the tip at (10, 20) fills
        /// (10,20), then (9..10,19), then (8..10,18).
        /// </summary>
        public unsafe void DrawDownLeftArrowhead(Int32 arrowheadTipX, Int32 arrowheadTipY, Int32 numRows, Int32 color)
        {
            // Returns early when the triangle misses the bitmap entirely: its rightmost column is
            // tipX, its leftmost is tipX - (numRows - 1), its lowest row is tipY and its highest
            // is tipY - (numRows - 1).
            if (arrowheadTipX < 0 || arrowheadTipX - PixelWidth + 1 >= numRows || arrowheadTipY < 0 || arrowheadTipY - PixelHeight + 1 >= numRows)
                return;

            Int32 yi = arrowheadTipY;

            for (Int32 rowLength = 0; rowLength < numRows; ++rowLength)
            {
                // Rows only move upward, so once y is negative every remaining row is above the
                // top; y is left unchanged and those rows are skipped.
                if (yi < 0)
                    continue;
                // Rows below the bitmap still move y upward, so that later rows can come into
                // view.
                if (yi >= PixelHeight)
                {
                    --yi;
                    continue;
                }

                Int32* destRow = (Int32*)(BackBuffer + yi * BackBufferStride);

                for (Int32 xi = arrowheadTipX - rowLength; xi <= arrowheadTipX; ++xi)
                {
                    // Clipping each pixel keeps a partly visible row inside the bitmap.
                    if (xi < 0)
                        continue;
                    if (xi >= PixelWidth)
                        continue;

                    destRow[xi] = color;
                }

                --yi;
            }
        }
        /// <summary>
        /// Mirrors DrawDownLeftArrowhead, but rows go downward (y increasing) from the tip; row k
        /// below the tip covers columns tipX - k through tipX.
        /// </summary>
        public unsafe void DrawUpLeftArrowhead(Int32 arrowheadTipX, Int32 arrowheadTipY, Int32 numRows, Int32 color)
        {
            // Returns early when the lowest row, tipY + numRows - 1, is above the top, or when the
            // tip is below the bottom.
            if (arrowheadTipX < 0 || arrowheadTipX - PixelWidth + 1 >= numRows || arrowheadTipY <= -numRows || arrowheadTipY >= PixelHeight)
                return;

            Int32 yi = arrowheadTipY;

            for (Int32 rowLength = 0; rowLength < numRows; ++rowLength)
            {
                // Rows above the bitmap still move y toward it; once y reaches PixelHeight, every
                // later row is below the bitmap and is skipped.
                if (yi < 0)
                {
                    ++yi;
                    continue;
                }
                if (yi >= PixelHeight)
                    continue;

                Int32* destRow = (Int32*)(BackBuffer + yi * BackBufferStride);

                for (Int32 xi = arrowheadTipX - rowLength; xi <= arrowheadTipX; ++xi)
                {
                    if (xi < 0)
                        continue;
                    if (xi >= PixelWidth)
                        continue;

                    destRow[xi] = color;
                }

                ++yi;
            }
        }
        /// <summary>
        /// Rows go upward from the tip as in DrawDownLeftArrowhead, but row k above the tip widens
        /// rightward to columns tipX through tipX + k.
        /// </summary>
        public unsafe void DrawDownRightArrowhead(Int32 arrowheadTipX, Int32 arrowheadTipY, Int32 numRows, Int32 color)
        {
            // Returns early when the rightmost column, tipX + numRows - 1, is left of 0, when the
            // tip column is past the right edge, or when the rows lie wholly above or below the
            // bitmap.
            if (arrowheadTipX <= -numRows || arrowheadTipX >= PixelWidth || arrowheadTipY < 0 || arrowheadTipY - PixelHeight + 1 >= numRows)
                return;

            Int32 yi = arrowheadTipY;

            for (Int32 rowLength = 0; rowLength < numRows; ++rowLength)
            {
                if (yi < 0)
                    continue;
                if (yi >= PixelHeight)
                {
                    --yi;
                    continue;
                }

                Int32* destRow = (Int32*)(BackBuffer + yi * BackBufferStride);

                for (Int32 xi = arrowheadTipX; xi <= arrowheadTipX + rowLength; ++xi)
                {
                    if (xi < 0)
                        continue;
                    if (xi >= PixelWidth)
                        continue;

                    destRow[xi] = color;
                }

                --yi;
            }
        }
        /// <summary>
        /// Rows go downward from the tip and widen rightward: row k below the tip covers columns
        /// tipX through tipX + k.
        /// </summary>
        public unsafe void DrawUpRightArrowhead(Int32 arrowheadTipX, Int32 arrowheadTipY, Int32 numRows, Int32 color)
        {
            // The four tests reject a triangle that lies wholly left of, right of, above or below
            // the bitmap.
            if (arrowheadTipX <= -numRows || arrowheadTipX >= PixelWidth || arrowheadTipY <= -numRows || arrowheadTipY >= PixelHeight)
                return;

            Int32 yi = arrowheadTipY;

            for (Int32 rowLength = 0; rowLength < numRows; ++rowLength)
            {
                if (yi < 0)
                {
                    ++yi;
                    continue;
                }
                if (yi >= PixelHeight)
                    continue;

                Int32* destRow = (Int32*)(BackBuffer + yi * BackBufferStride);

                for (Int32 xi = arrowheadTipX; xi <= arrowheadTipX + rowLength; ++xi)
                {
                    if (xi < 0)
                        continue;
                    if (xi >= PixelWidth)
                        continue;

                    destRow[xi] = color;
                }

                ++yi;
            }
        }
    }
}
