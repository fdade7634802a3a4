using System;
using System.Windows.Forms;

namespace colga
{
    public unsafe partial class aviwindow
    {
        public void imageRePaint()
        {
        }
    }
}
