/*
 * Serves grid cells: requested column indices become column kinds, the repository fetches cells
 * for those rows and kinds, and each cell's kind is mapped back to a column id.
 */
using Controls;
using Zenbera.Shared;
using System.Collections.Generic;

namespace Zenbera.Views
{
    internal class SuperGridBoxDataSource : ISuperGridBoxDataSource
    {
        private IGanttDataRepository2 repository;
        private GanttColumnKind[] columnKinds;
        private Dictionary<GanttColumnKind, int> columnIds;

        public SuperGridBoxDataSource(
            IGanttDataRepository2 repository,
            GanttColumnKind[] columnKinds,
            Dictionary<GanttColumnKind, int> columnIds)
        {
            this.repository = repository;
            this.columnKinds = columnKinds;
            this.columnIds = columnIds;

            this.kindBuffer = new List<GanttColumnKind>();
            this.cellBuffer = new List<SuperGridBoxCell>();
        }

        readonly List<GanttColumnKind> kindBuffer;
        readonly List<SuperGridBoxCell> cellBuffer;

        public IReadOnlyCollection<SuperGridBoxCell> GetGridCells(IReadOnlyList<int> rows, IReadOnlyList<int> cols)
        {
            this.kindBuffer.Clear();
            this.cellBuffer.Clear();

            // Each entry of cols indexes columnKinds; out-of-range values throw.
            foreach (var col in cols)
                this.kindBuffer.Add(columnKinds[col]);

            var tcells = this.repository.GetTableCells(rows, this.kindBuffer);

            foreach (var tcell in tcells)
                cellBuffer.Add(new SuperGridBoxCell(tcell.rowId, this.columnIds[tcell.column], tcell.data));

            // This one list is returned by every call and cleared by the next.
            return cellBuffer;
        }
    }
}
