using System;
using System.Windows.Forms;

namespace colga
{
    public unsafe partial class aviwindow
    {
        /// <summary>
        /// Under Mono an MDI child shown before its parent is shown with the parent only while it
        /// has no window, and hiding it cannot undo that. So the first show makes the window and
        /// keeps it hidden, and a second show before the parent's drops it again so that it
        /// appears with the parent.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value);
            if (value && base.MdiParent != null && !base.MdiParent.Visible)
            {
                if (!base.IsHandleCreated)
                {
                    base.CreateHandle();
                }
                else
                {
                    base.DestroyHandle();
                }
            }
        }

        /// <summary>
        /// Draws the current frame in panel1 with mdichild's drawing, at the zoom, grid and draw
        /// type of the 表示 menu; the GL context is made at the first paint.
        /// </summary>
        public void imageRePaint()
        {
            if (this.hRC == null)
            {
                this.hRC = mdichild.gl_context_create(this.panel1, out this.hDC);
            }
            clgbase clg = clgbase.CLG;
            mdichild.image_draw(this.hDC, this.hRC, this.panel1.Width, this.panel1.Height, this.image, clg.zoom_level, clg.grid_mode, clg.draw_type, 0, 0, ref this.transparent_tex, ref aviwindow.bg_image_buf, aviwindow.primbuf, aviwindow.imageList_backGrpond);
        }
    }
}
