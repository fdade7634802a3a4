using System;
using System.Windows.Forms;

namespace colga
{
	public partial class mdichild
	{
		private void panel2_MouseDown(object sender, MouseEventArgs e)
		{
		}
		private void panel2_MouseMove(object sender, MouseEventArgs e)
		{
		}
		private void pen_draw_sub(int x, int y, int color_pos, int pen_width, int pen_mode)
		{
		}
	}
}
