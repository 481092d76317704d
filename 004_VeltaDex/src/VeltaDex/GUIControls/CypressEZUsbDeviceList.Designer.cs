using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace VeltaDex.GUIControls
{
    partial class CypressEZUsbDeviceList
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button refreshDevicesButton;
        private System.Windows.Forms.ListView idListview;
        private System.Windows.Forms.ColumnHeader deviceIDColumn;
        private System.Windows.Forms.ColumnHeader ProductIDColumn;
        private System.Windows.Forms.TextBox nameTextbox;
        private System.Windows.Forms.Button changeEepromIDButton;
        private System.Windows.Forms.Button fpgaLoadButton;
        private System.Windows.Forms.TextBox fpgaPathTextbox;
        private System.Windows.Forms.ColumnHeader vendorIDColumn;
        private System.Windows.Forms.ColumnHeader typeColumn;
        private System.Windows.Forms.ColumnHeader idColumn;
        private System.Windows.Forms.Button browseFpgaFileButton;
        private System.Windows.Forms.ColumnHeader revisionColumn;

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
            this.idListview = new System.Windows.Forms.ListView();
            this.deviceIDColumn = new System.Windows.Forms.ColumnHeader();
            this.vendorIDColumn = new System.Windows.Forms.ColumnHeader();
            this.ProductIDColumn = new System.Windows.Forms.ColumnHeader();
            this.typeColumn = new System.Windows.Forms.ColumnHeader();
            this.idColumn = new System.Windows.Forms.ColumnHeader();
            this.nameTextbox = new System.Windows.Forms.TextBox();
            this.changeEepromIDButton = new System.Windows.Forms.Button();
            this.fpgaLoadButton = new System.Windows.Forms.Button();
            this.fpgaPathTextbox = new System.Windows.Forms.TextBox();
            this.browseFpgaFileButton = new System.Windows.Forms.Button();
            this.revisionColumn = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // refreshDevicesButton
            // 
            this.refreshDevicesButton.Location = new System.Drawing.Point(3, 274);
            this.refreshDevicesButton.Name = "refreshDevicesButton";
            this.refreshDevicesButton.Size = new System.Drawing.Size(109, 52);
            this.refreshDevicesButton.TabIndex = 0;
            this.refreshDevicesButton.Text = "Refresh Devices";
            this.refreshDevicesButton.UseVisualStyleBackColor = true;
            this.refreshDevicesButton.Click += new System.EventHandler(this.refreshDevicesButton_Click);
            // 
            // idListview
            // 
            this.idListview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.deviceIDColumn,
            this.vendorIDColumn,
            this.ProductIDColumn,
            this.typeColumn,
            this.idColumn,
            this.revisionColumn});
            this.idListview.FullRowSelect = true;
            this.idListview.HideSelection = false;
            this.idListview.Location = new System.Drawing.Point(3, 3);
            this.idListview.MultiSelect = false;
            this.idListview.Name = "idListview";
            this.idListview.Size = new System.Drawing.Size(568, 252);
            this.idListview.TabIndex = 1;
            this.idListview.UseCompatibleStateImageBehavior = false;
            this.idListview.View = System.Windows.Forms.View.Details;
            // 
            // deviceIDColumn
            // 
            this.deviceIDColumn.Text = "Device Index";
            this.deviceIDColumn.Width = 80;
            // 
            // vendorIDColumn
            // 
            this.vendorIDColumn.Text = "Vendor ID";
            this.vendorIDColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.vendorIDColumn.Width = 80;
            // 
            // ProductIDColumn
            // 
            this.ProductIDColumn.Text = "Product ID";
            this.ProductIDColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.ProductIDColumn.Width = 80;
            // 
            // typeColumn
            // 
            this.typeColumn.Text = "Type";
            this.typeColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.typeColumn.Width = 126;
            // 
            // idColumn
            // 
            this.idColumn.Text = "Eeprom ID";
            this.idColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.idColumn.Width = 133;
            // 
            // nameTextbox
            // 
            this.nameTextbox.Location = new System.Drawing.Point(277, 276);
            this.nameTextbox.Name = "nameTextbox";
            this.nameTextbox.Size = new System.Drawing.Size(100, 20);
            this.nameTextbox.TabIndex = 2;
            // 
            // changeEepromIDButton
            // 
            this.changeEepromIDButton.Location = new System.Drawing.Point(149, 274);
            this.changeEepromIDButton.Name = "changeEepromIDButton";
            this.changeEepromIDButton.Size = new System.Drawing.Size(109, 23);
            this.changeEepromIDButton.TabIndex = 3;
            this.changeEepromIDButton.Text = "Change Eeprom ID";
            this.changeEepromIDButton.UseVisualStyleBackColor = true;
            this.changeEepromIDButton.Click += new System.EventHandler(this.changeEepromidButton_Click);
            // 
            // fpgaLoadButton
            // 
            this.fpgaLoadButton.Location = new System.Drawing.Point(149, 303);
            this.fpgaLoadButton.Name = "fpgaLoadButton";
            this.fpgaLoadButton.Size = new System.Drawing.Size(109, 23);
            this.fpgaLoadButton.TabIndex = 4;
            this.fpgaLoadButton.Text = "Load FPGA Code";
            this.fpgaLoadButton.UseVisualStyleBackColor = true;
            this.fpgaLoadButton.Click += new System.EventHandler(this.fpgaLoadButton_Click);
            // 
            // fpgaPathTextbox
            // 
            this.fpgaPathTextbox.Location = new System.Drawing.Point(277, 305);
            this.fpgaPathTextbox.Name = "fpgaPathTextbox";
            this.fpgaPathTextbox.Size = new System.Drawing.Size(258, 20);
            this.fpgaPathTextbox.TabIndex = 5;
            // 
            // browseFpgaFileButton
            // 
            this.browseFpgaFileButton.Location = new System.Drawing.Point(538, 302);
            this.browseFpgaFileButton.Name = "browseFpgaFileButton";
            this.browseFpgaFileButton.Size = new System.Drawing.Size(33, 23);
            this.browseFpgaFileButton.TabIndex = 6;
            this.browseFpgaFileButton.Text = "...";
            this.browseFpgaFileButton.UseVisualStyleBackColor = true;
            this.browseFpgaFileButton.Click += new System.EventHandler(this.browseFpgaFileButton_Click);
            // 
            // revisionColumn
            // 
            this.revisionColumn.Text = "Revision";
            // 
            // CypressEZUsbDeviceList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.browseFpgaFileButton);
            this.Controls.Add(this.fpgaPathTextbox);
            this.Controls.Add(this.fpgaLoadButton);
            this.Controls.Add(this.changeEepromIDButton);
            this.Controls.Add(this.nameTextbox);
            this.Controls.Add(this.idListview);
            this.Controls.Add(this.refreshDevicesButton);
            this.Name = "CypressEZUsbDeviceList";
            this.Size = new System.Drawing.Size(575, 328);
            this.Load += new System.EventHandler(this.refreshDevicesButton_Click);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
