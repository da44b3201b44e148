using System.Windows.Forms;

namespace MMM_GraphEditor
{
    /// <summary>
    /// Scrolling panel of the graph area: the outer one scrolls sideways and holds the frame ruler
    /// and the inner one, which scrolls up and down and holds the GraphPort.
    /// </summary>
    public class GraphPanel : Panel
    {
        // Passes an invalidation on to the children, so a Refresh of the editor control redraws
        // the ruler and the graph on runtimes that invalidate only direct children.
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            base.OnInvalidated(e);
            foreach (Control child in Controls)
                child.Invalidate();
        }
    }
}
