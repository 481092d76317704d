using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VeltaDex.GUIControls;
namespace Test
{
    partial class Form1 
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage USBXpressTab;
        private VeltaDex.GUIControls.USBXpressDeviceList usbXpressDeviceList1;
        private System.Windows.Forms.TabPage EzUSBTab;
        private VeltaDex.GUIControls.CypressEZUsbDeviceList cypressEZUsbDeviceList1;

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
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.USBXpressTab = new System.Windows.Forms.TabPage();
            this.EzUSBTab = new System.Windows.Forms.TabPage();
            this.cypressEZUsbDeviceList1 = new VeltaDex.GUIControls.CypressEZUsbDeviceList();
            this.usbXpressDeviceList1 = new VeltaDex.GUIControls.USBXpressDeviceList();
            this.tabControl1.SuspendLayout();
            this.USBXpressTab.SuspendLayout();
            this.EzUSBTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.USBXpressTab);
            this.tabControl1.Controls.Add(this.EzUSBTab);
            this.tabControl1.Location = new System.Drawing.Point(1, 1);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(581, 472);
            this.tabControl1.TabIndex = 0;
            // 
            // USBXpressTab
            // 
            this.USBXpressTab.Controls.Add(this.usbXpressDeviceList1);
            this.USBXpressTab.Location = new System.Drawing.Point(4, 22);
            this.USBXpressTab.Name = "USBXpressTab";
            this.USBXpressTab.Padding = new System.Windows.Forms.Padding(3);
            this.USBXpressTab.Size = new System.Drawing.Size(573, 446);
            this.USBXpressTab.TabIndex = 0;
            this.USBXpressTab.Text = "USBXpress";
            this.USBXpressTab.UseVisualStyleBackColor = true;
            // 
            // EzUSBTab
            // 
            this.EzUSBTab.Controls.Add(this.cypressEZUsbDeviceList1);
            this.EzUSBTab.Location = new System.Drawing.Point(4, 22);
            this.EzUSBTab.Name = "EzUSBTab";
            this.EzUSBTab.Padding = new System.Windows.Forms.Padding(3);
            this.EzUSBTab.Size = new System.Drawing.Size(573, 434);
            this.EzUSBTab.TabIndex = 1;
            this.EzUSBTab.Text = "Ez-USB";
            this.EzUSBTab.UseVisualStyleBackColor = true;
            // 
            // cypressEZUsbDeviceList1
            // 
            this.cypressEZUsbDeviceList1.Location = new System.Drawing.Point(-2, 0);
            this.cypressEZUsbDeviceList1.Name = "cypressEZUsbDeviceList1";
            this.cypressEZUsbDeviceList1.Size = new System.Drawing.Size(575, 328);
            this.cypressEZUsbDeviceList1.TabIndex = 0;
            // 
            // usbXpressDeviceList1
            // 
            this.usbXpressDeviceList1.Location = new System.Drawing.Point(0, 0);
            this.usbXpressDeviceList1.Name = "usbXpressDeviceList1";
            this.usbXpressDeviceList1.Size = new System.Drawing.Size(570, 437);
            this.usbXpressDeviceList1.TabIndex = 0;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(582, 473);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.Text = "USB Devices";
            this.tabControl1.ResumeLayout(false);
            this.USBXpressTab.ResumeLayout(false);
            this.EzUSBTab.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
