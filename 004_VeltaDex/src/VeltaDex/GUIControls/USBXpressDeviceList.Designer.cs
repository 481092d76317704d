using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace VeltaDex.GUIControls
{
    partial class USBXpressDeviceList
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button refreshDevicesButton;
        private System.Windows.Forms.ListView deviceListview;
        private System.Windows.Forms.ColumnHeader deviceIndexColumn;
        private System.Windows.Forms.ColumnHeader serialColumn;
        private System.Windows.Forms.ColumnHeader productColumn;
        private System.Windows.Forms.ColumnHeader bootloaderColumn;
        private System.Windows.Forms.ColumnHeader applicationColumn;
        private System.Windows.Forms.ColumnHeader libraryColumn;
        private System.Windows.Forms.ColumnHeader modeColumn;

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
            this.refreshDevicesButton = new System.Windows.Forms.Button();
            this.deviceListview = new System.Windows.Forms.ListView();
            this.deviceIndexColumn = new System.Windows.Forms.ColumnHeader();
            this.serialColumn = new System.Windows.Forms.ColumnHeader();
            this.productColumn = new System.Windows.Forms.ColumnHeader();
            this.bootloaderColumn = new System.Windows.Forms.ColumnHeader();
            this.applicationColumn = new System.Windows.Forms.ColumnHeader();
            this.libraryColumn = new System.Windows.Forms.ColumnHeader();
            this.modeColumn = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // refreshDevicesButton
            // 
            this.refreshDevicesButton.Location = new System.Drawing.Point(3, 382);
            this.refreshDevicesButton.Name = "refreshDevicesButton";
            this.refreshDevicesButton.Size = new System.Drawing.Size(109, 52);
            this.refreshDevicesButton.TabIndex = 0;
            this.refreshDevicesButton.Text = "Refresh Devices";
            this.refreshDevicesButton.UseVisualStyleBackColor = true;
            this.refreshDevicesButton.Click += new System.EventHandler(this.refreshDevicesButton_Click);
            // 
            // deviceListview
            // 
            this.deviceListview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.deviceIndexColumn,
            this.serialColumn,
            this.productColumn,
            this.bootloaderColumn,
            this.applicationColumn,
            this.libraryColumn,
            this.modeColumn});
            this.deviceListview.FullRowSelect = true;
            this.deviceListview.HideSelection = false;
            this.deviceListview.Location = new System.Drawing.Point(3, 3);
            this.deviceListview.MultiSelect = false;
            this.deviceListview.Name = "deviceListview";
            this.deviceListview.Size = new System.Drawing.Size(564, 370);
            this.deviceListview.TabIndex = 1;
            this.deviceListview.UseCompatibleStateImageBehavior = false;
            this.deviceListview.View = System.Windows.Forms.View.Details;
            // 
            // columns
            // 
            this.deviceIndexColumn.Text = "Index";
            this.deviceIndexColumn.Width = 40;
            this.serialColumn.Text = "Serial Number";
            this.serialColumn.Width = 115;
            this.productColumn.Text = "Product";
            this.productColumn.Width = 140;
            this.bootloaderColumn.Text = "Bootloader";
            this.bootloaderColumn.Width = 65;
            this.applicationColumn.Text = "Application";
            this.applicationColumn.Width = 65;
            this.libraryColumn.Text = "Library";
            this.libraryColumn.Width = 50;
            this.modeColumn.Text = "Running";
            this.modeColumn.Width = 80;
            // 
            // USBXpressDeviceList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.deviceListview);
            this.Controls.Add(this.refreshDevicesButton);
            this.Name = "USBXpressDeviceList";
            this.Size = new System.Drawing.Size(570, 437);
            this.Load += new System.EventHandler(this.refreshDevicesButton_Click);
            this.ResumeLayout(false);
        }
    }
}
