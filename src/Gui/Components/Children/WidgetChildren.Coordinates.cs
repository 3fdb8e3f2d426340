using Ixmeno.Geometry;
using Ixmeno.Gui.Components.Rects;

namespace Ixmeno.Gui.Components.Children {
    public partial class WidgetChildren<TChild> {
        /// <summary>
        /// Derives the three rects from the rect provider: the clip rect lies ClipPadding inside
        /// it, the client rect BorderPadding inside the clip rect, and the offset client rect is
        /// the client rect moved by the offset. Children are placed against the offset client rect,
        /// so a scroll offset of (0, -30) moves them up by 30.
        /// </summary>
        private void OnScreenRectChanged(object? sender, RectEventArgs? e) {
            Rect rect = this.RectProvider.ScreenRect;
            Rect clipRect = this.ClipPadding.ShrinkRect(rect);
            Rect clientRect = this.BorderPadding.ShrinkRect(clipRect);
            Vector2 offset = this.OffsetProvider?.Value ?? Vector2.Zero;
            Rect offsetClientRect = new Rect(clientRect.X + offset.X, clientRect.Y + offset.Y, clientRect.Width, clientRect.Height);

            this._clipRect.ScreenRect = clipRect;
            this._clientRect.ScreenRect = clientRect;
            this._offsetClientRect.ScreenRect = offsetClientRect;

            // The clipper holds a copy of the clip rect, and culling compares the children with
            // it, so both follow every change.
            this.RefreshClipper();
            this.RefreshAllVisibility();
        }

        /// <summary>
        /// Maps a UI point into children space, where the children's local rects live.
        /// </summary>
        public Vector2 ScreenToChildrenPoint(Vector2 point) {
            Rect offsetClientRect = this._offsetClientRect.ScreenRect;
            return new Vector2(point.X - offsetClientRect.X, point.Y - offsetClientRect.Y);
        }

        public Vector2 ChildrenToScreenPoint(Vector2 point) {
            Rect offsetClientRect = this._offsetClientRect.ScreenRect;
            return new Vector2(point.X + offsetClientRect.X, point.Y + offsetClientRect.Y);
        }
    }
}
