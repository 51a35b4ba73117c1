/*
 * Buckets vertex centers into a uniform grid over the rendering area, so a pixel position can be
 * matched to a nearby vertex without scanning every vertex. The constructor transforms each center
 * once with the camera matrix and files it, with its array index, into one cell. Query then tests
 * only the cell under the point and its up to eight neighbours. The grid and the transformed
 * points are fixed at construction.
 */
using Zenbera.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zenbera.Views
{
    internal class VertexSpatialIndex
    {
        // Data buffers:
        private readonly VertexData[] vertices;
        private readonly int numRows;
        private readonly int numCols;
        /// <summary>
        /// A cell stays null until a vertex lands in it; Query skips null cells.
        /// </summary>
        private readonly List<(Point vertex, int index)>[,] cells;
        private readonly Size renderingSize;

        // State that we derive from view state:
        private readonly double cellWidthRecip;
        private readonly double cellHeightRecip;
        private readonly double squaredCollisionRadius;
        private readonly List<List<(Point vertex, int index)>> cellsToQuery;
        private readonly double MaxCellSizeInVertexSpace = 4;

        public VertexSpatialIndex(VertexData[] vertices, Camera camera, double collisionRadius)
        {
            this.vertices = vertices;

            // The cell count is first chosen so each cell spans at most 4 tree units, then the
            // grid is reshaped to the screen's aspect ratio while keeping about that count.
            // Example: a 40 by 20 tree rectangle gives 5 by 10 = 50 cells; on an 800 by 400
            // surface (aspect 2), rows = ceil(sqrt(25)) = 5 and cols = ceil(50 / 5) = 10.
            var numRowsUnscaled = (int)Math.Max(1.0, Math.Ceiling(camera.RenderingBoundsInTreeSpace.Height / MaxCellSizeInVertexSpace));
            var numColsUnscaled = (int)Math.Max(1.0, Math.Ceiling(camera.RenderingBoundsInTreeSpace.Width / MaxCellSizeInVertexSpace));
            var numCellsUnscaled = numRowsUnscaled * numColsUnscaled;

            var aspectRatio = camera.RenderingSize.Width / camera.RenderingSize.Height;
            numRows = (int)Math.Ceiling(Math.Sqrt(numCellsUnscaled / aspectRatio));
            numCols = (int)Math.Ceiling(numCellsUnscaled * 1.0 / numRows);
            cells = new List<(Point vertex, int index)>[numRows, numCols];
            this.renderingSize = camera.RenderingSize;
            // Reciprocals of the cell size turn a render-space coordinate into a cell index by
            // multiplication; in the example, 10 / 800 gives cells 80 pixels wide.
            this.cellWidthRecip = numCols / camera.RenderingSize.Width;
            this.cellHeightRecip = numRows / camera.RenderingSize.Height;
            // Squared so Query can compare squared distances without a square root.
            this.squaredCollisionRadius = Math.Pow(collisionRadius, 2.0);

            this.cellsToQuery = new List<List<(Point vertex, int index)>>();

            var activeEntries = 0;
            var toRenderSpace = camera.TreeSpaceToRenderingSpace;
            for (var i = 0; i < vertices.Length; i++)
            {
                var v = toRenderSpace.Transform(vertices[i].center);
                // Vertices outside the rendering area go into the nearest edge cell, so points near the edge can still hit them.
                int cellCol = (int)Math.Min(numCols - 1, Math.Max(0.0, v.X * cellWidthRecip));
                int cellRow = (int)Math.Min(numRows - 1, Math.Max(0.0, v.Y * cellHeightRecip));
                var cell = cells[cellRow, cellCol];
                if (cell == null)
                {
                    cells[cellRow, cellCol] = new() { (v, i) };
                    ++activeEntries;
                }
                else
                {
                    cell.Add((v, i));
                }
            }
        }

        private void rebuildIndex(Matrix toRenderSpace)
        {
        }

        public int? Query(Point pointInRenderSpace)
        {
            // Points outside the rendering area never hit, even though clamped off-screen vertices
            // sit in the edge cells.
            if (pointInRenderSpace.X < 0.0 || pointInRenderSpace.X >= renderingSize.Width ||
                pointInRenderSpace.Y < 0.0 || pointInRenderSpace.Y >= renderingSize.Height)
            {
                return null;
            }

            // Cleared first so cells gathered by the previous call are not searched again.
            cellsToQuery.Clear();
            // Truncation gives the cell; with the example grid, the point (170, 95) lands in
            // column 2, row 1.
            int cellCol = (int)(pointInRenderSpace.X * cellWidthRecip);
            int cellRow = (int)(pointInRenderSpace.Y * cellHeightRecip);
            if (cellRow >= 1)
            {
                if (cellCol >= 1)
                {
                    cellsToQuery.Add(cells[cellRow - 1, cellCol - 1]);
                }
                cellsToQuery.Add(cells[cellRow - 1, cellCol]);
                if (cellCol < numCols - 1)
                {
                    cellsToQuery.Add(cells[cellRow - 1, cellCol + 1]);
                }
            }

            if (cellCol >= 1)
            {
                cellsToQuery.Add(cells[cellRow, cellCol - 1]);
            }
            cellsToQuery.Add(cells[cellRow, cellCol]);
            if (cellCol < numCols - 1)
            {
                cellsToQuery.Add(cells[cellRow, cellCol + 1]);
            }

            if (cellRow < numRows - 1)
            {
                if (cellCol >= 1)
                {
                    cellsToQuery.Add(cells[cellRow + 1, cellCol - 1]);
                }
                cellsToQuery.Add(cells[cellRow + 1, cellCol]);
                if (cellCol < numCols - 1)
                {
                    cellsToQuery.Add(cells[cellRow + 1, cellCol + 1]);
                }
            }

            // Cells are visited row by row from the top, and the first vertex within the radius is
            // returned, not necessarily the nearest. A vertex is found only if it lies in the
            // point's cell or a neighbouring one.
            foreach (var cell in cellsToQuery)
            {
                if (cell != null)
                {
                    foreach (var (vertex, index) in cell)
                    {
                        if ((pointInRenderSpace - vertex).LengthSquared <= squaredCollisionRadius)
                        {
                            return index;
                        }
                    }
                }
            }

            return null;
        }
    }
}
