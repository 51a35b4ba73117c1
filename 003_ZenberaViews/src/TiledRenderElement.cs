/*
 * Declares a WPF FrameworkElement, generic over a render-inputs type, that has only an empty
 * constructor.
 */
using System;
using System.Windows;

using static System.Math;

namespace Zenbera.Views
{
    class TiledRenderElement<TRenderInputs> : FrameworkElement
    {
        public TiledRenderElement()
        {
        }
    }
}
