using System;
using System.Windows.Forms;

namespace colga
{
    public unsafe partial class aviwindow
    {
        /// <summary>
        /// Under Mono an MDI child hidden before its window exists is shown with its parent all
        /// the same, so the window is made when it is shown.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value);
            if (value && !base.IsHandleCreated && base.MdiParent != null)
            {
                base.CreateHandle();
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
