/*
 * Holds, unchanged after construction, the pixel size of the rendered area, the tree-space
 * rectangle shown there, and the matrix that maps tree coordinates to rendering coordinates.
 */
using System.Windows;
using System.Windows.Media;

namespace Zenbera.Views
{
    internal class Camera
    {
        private readonly Size renderingSize;
        private readonly Rect renderingBoundsInTreeSpace;
        private readonly Matrix treeSpaceToRenderingSpace;

        /// <summary>
        /// Stores the three values as given; nothing here checks that the matrix actually maps the
        /// rectangle onto the size.
        /// </summary>
        public Camera(Size renderingSize, Rect renderingBoundsInTreeSpace, Matrix treeSpaceToRenderingSpace)
        {
            this.renderingSize = renderingSize;
            this.renderingBoundsInTreeSpace = renderingBoundsInTreeSpace;
            this.treeSpaceToRenderingSpace = treeSpaceToRenderingSpace;
        }


        public Size RenderingSize => renderingSize;
        public Rect RenderingBoundsInTreeSpace => renderingBoundsInTreeSpace;
        public Matrix TreeSpaceToRenderingSpace => treeSpaceToRenderingSpace;
    }
}
