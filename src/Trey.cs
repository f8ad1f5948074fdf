/*
 * Puts Window1's icon in the notification area, with a two-item context menu that shows or hides
 * that window. After each click only the item that still applies stays enabled, starting with show
 * disabled because the window is visible. Dispose releases the components container, which owns
 * the icon and the menu, so the icon leaves the tray.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;

namespace Remember_v
{
    public class Trey : System.ComponentModel.Component
    {
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem showWindow;
        private System.Windows.Forms.ToolStripMenuItem hideWindow;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Trey));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.showWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.hideWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "Remember v. 2.0";
            this.notifyIcon.Visible = true;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showWindow,
            this.hideWindow});
            this.contextMenuStrip.Name = "contextMenuStrip1";
            this.contextMenuStrip.Size = new System.Drawing.Size(149, 48);
            // 
            // showWindow
            // 
            this.showWindow.Name = "showWindow";
            this.showWindow.Size = new System.Drawing.Size(148, 22);
            this.showWindow.Text = "Восстановить";
            // 
            // hideWindow
            // 
            this.hideWindow.Name = "hideWindow";
            this.hideWindow.Size = new System.Drawing.Size(148, 22);
            this.hideWindow.Text = "Свернуть";
            this.contextMenuStrip.ResumeLayout(false);
        }
        private System.ComponentModel.IContainer components = null;
        private Window1 win = null;
        public Trey(Window1 wnd)
        {
            this.win = wnd;
            this.InitializeComponent();

            this.showWindow.Click += new System.EventHandler(this.show_Click);
            this.hideWindow.Click += new System.EventHandler(this.hide_Click);
            this.showWindow.Enabled = false;
        }

        /// <summary>
        /// Public so that Window1's own hide button can call it and keep the two menu items in
        /// step.
        /// </summary>
        public void hide_Click(Object sender, System.EventArgs e)
        {
            this.showWindow.Enabled = true;
            this.hideWindow.Enabled = false;
            this.win.Hide();
        }
        /// <summary>
        /// Activate brings the restored window to the front after Show.
        /// </summary>
        private void show_Click(Object sender, System.EventArgs e)
        {
            this.showWindow.Enabled = false;
            this.hideWindow.Enabled = true;
            this.win.Show();
            this.win.Activate();
        }
    }
}
