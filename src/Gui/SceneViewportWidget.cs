using Ixmeno.Graphics;
using Ixmeno.Gui.Components.Scene;
using Ixmeno.Scene2D;
using Ixmeno.Serialization;
using Ixmeno.Utilities;
using System;

namespace Ixmeno.Gui
{
    /// <summary>
    /// A <see cref="Widget"/> that can view a <see cref="SceneViewport"/>.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public class SceneViewportWidget : StaticWidget
    {
        /// <summary>
        /// Lazily built on first read of Default; it adds no settings beyond StaticWidget.Default.
        /// </summary>
        private static SceneViewportWidget p_default;

        /// <summary>
        /// The default widget.
        /// </summary>
        public static SceneViewportWidget Default
        {
            get
            {
                if (p_default == null)
                {
                    // Null viewport and null settings source; the StaticWidget settings are copied
                    // on the next line.
                    p_default = new SceneViewportWidget(null, null);
                    p_default.CopySettingsFrom(StaticWidget.Default);
                }
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }

        /// <summary>
        /// Manages the viewport rendering.
        /// </summary>
        [Serialize(Optional = true, ReadContentOnly = true)]
        public WidgetSceneViewportController ViewportController { get; }

        /// <summary>
        /// The viewport.
        /// </summary>
        public SceneViewport Viewport
        {
            get
            {
                return ViewportController.Viewport;
            }
            set
            {
                // Forwards to the controller, which is the single owner of the viewport reference.
                ViewportController.Viewport = value;
            }
        }

        /// <summary>
        /// Creates a new widget with `viewport` and `copySettingsFrom`.
        /// </summary>
        /// <param name="viewport">The viewport.</param>
        /// <param name="copySettingsFrom">The widget to copy settings from, or null.</param>
        public SceneViewportWidget(SceneViewport viewport, SceneViewportWidget copySettingsFrom) : base(null)
        {
            // The controller renders the viewport into the widget's nine-slice area and must exist
            // before CopySettingsFrom runs.
            ViewportController = new WidgetSceneViewportController(viewport, NineSlice);
            Components.Add(ViewportController);
            if (copySettingsFrom != null) CopySettingsFrom(copySettingsFrom);
        }
        /// <summary>
        /// Creates a new widget with `viewport` and <see cref="Default"/>.
        /// </summary>
        /// <param name="viewport">The viewport.</param>
        public SceneViewportWidget(SceneViewport viewport) : this(viewport, Default) { }
        /// <summary>
        /// Creates a new widget with null and `copySettingsFrom`.
        /// </summary>
        /// <param name="copySettingsFrom">The widget to copy settings from, or null.</param>
        public SceneViewportWidget(SceneViewportWidget copySettingsFrom) : this(null, copySettingsFrom) { }
        /// <summary>
        /// Creates a new widget with null and <see cref="Default"/>.
        /// </summary>
        public SceneViewportWidget() : this(null, Default) { }

        public void CopySettingsFrom(SceneViewportWidget other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            // Copies only controller settings; the viewport reference itself is not one of the
            // copied settings.
            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                ViewportController.CopySettingsFrom(other.ViewportController);
            });
        }
    }
}
