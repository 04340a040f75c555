using System.Windows;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// A visual that answers WM_NCHITTEST for the area it covers (e.g. a custom caption or resize grip).
    /// </summary>
    public interface INcHitTestableVisual
    {
        /// <summary>
        /// Returns the hit-test code (HT*) for a point in screen coordinates, or HTNOWHERE to let the parent answer.
        /// </summary>
        int NcHitTest(Point point);
    }
}
