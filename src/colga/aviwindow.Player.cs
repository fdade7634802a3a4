using System;
using System.Windows.Forms;

namespace colga
{
    public unsafe partial class aviwindow
    {
        int VFWIN_OpenAVIFile(string filename)
        {
            return -1;
        }

        int VFWIN_SetFrame(int mode)
        {
            return 0;
        }

        void VFWIN_Reflesh()
        {
        }

        void VFWIN_SaveAVI()
        {
        }

        void backGroundWork()
        {
        }

        private void aviwindow_VisibleChanged(object sender, EventArgs e)
        {
        }
    }
}
