using System;
using System.Windows.Forms;

namespace colga
{
	public partial class mdichild
	{
		public void imageRePaint()
		{
		}
		private void mdichild_FormClosed(object sender, FormClosedEventArgs e)
		{
		}
	}
}
