/*
 * Opens an 800 by 400 black window filled by a FullSpectrumView preloaded with its test sine, then
 * runs the Windows Forms message loop until closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SDR_DEV_APP
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var view = new FullSpectrumView { Dock = DockStyle.Fill };
            var form = new Form { Text = "SDR_DEV_APP", BackColor = Color.Black, ClientSize = new Size(800, 400) };
            form.Controls.Add(view);
            view.SetTestSinus();
            Application.Run(form);
        }
    }
}
