/*
 * Host window for the browser controls; it minimizes itself and leaves the taskbar whenever its
 * visibility changes.
 */
using System;
using System.Windows.Forms;

namespace HarvesterBrowser
{
    class BrowserForm : Form
    {
        protected override void OnVisibleChanged(EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
            this.ShowInTaskbar = false;

            base.OnVisibleChanged(e);
        }
    }
}
