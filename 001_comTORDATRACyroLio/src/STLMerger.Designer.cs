using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.TORDATRA.CyroLio
{
	partial class STLMerger
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(STLMerger));
			this.btnSource8 = new System.Windows.Forms.Button();
			this.btnSource7 = new System.Windows.Forms.Button();
			this.btnSource6 = new System.Windows.Forms.Button();
			this.btnSource5 = new System.Windows.Forms.Button();
			this.btnSource4 = new System.Windows.Forms.Button();
			this.btnSource3 = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnDelete8 = new System.Windows.Forms.Button();
			this.btnDelete7 = new System.Windows.Forms.Button();
			this.btnDelete6 = new System.Windows.Forms.Button();
			this.btnDelete5 = new System.Windows.Forms.Button();
			this.btnDelete4 = new System.Windows.Forms.Button();
			this.btnDelete3 = new System.Windows.Forms.Button();
			this.btnDelete2 = new System.Windows.Forms.Button();
			this.btnDelete1 = new System.Windows.Forms.Button();
			this.btnSource2 = new System.Windows.Forms.Button();
			this.btnSource1 = new System.Windows.Forms.Button();
			this.btnTarget = new System.Windows.Forms.Button();
			this.textBox9 = new System.Windows.Forms.TextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.textBox10 = new System.Windows.Forms.TextBox();
			this.btnMerge = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.VisCAM_Viewer = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnSource8
			// 
			this.btnSource8.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSource8.Location = new System.Drawing.Point(632, 348);
			this.btnSource8.Name = "btnSource8";
			this.btnSource8.Size = new System.Drawing.Size(90, 23);
			this.btnSource8.TabIndex = 18;
			this.btnSource8.Text = "Durchsuchen";
			this.btnSource8.UseVisualStyleBackColor = true;
			this.btnSource8.Click += new System.EventHandler(this.btnSource8_Click);
			// 
			// btnSource7
			// 
			this.btnSource7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSource7.Location = new System.Drawing.Point(632, 301);
			this.btnSource7.Name = "btnSource7";
			this.btnSource7.Size = new System.Drawing.Size(90, 23);
			this.btnSource7.TabIndex = 17;
			this.btnSource7.Text = "Durchsuchen";
			this.btnSource7.UseVisualStyleBackColor = true;
			this.btnSource7.Click += new System.EventHandler(this.btnSource7_Click);
			// 
			// btnSource6
			// 
			this.btnSource6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSource6.Location = new System.Drawing.Point(632, 254);
			this.btnSource6.Name = "btnSource6";
			this.btnSource6.Size = new System.Drawing.Size(90, 23);
			this.btnSource6.TabIndex = 16;
			this.btnSource6.Text = "Durchsuchen";
			this.btnSource6.UseVisualStyleBackColor = true;
			this.btnSource6.Click += new System.EventHandler(this.btnSource6_Click);
			// 
			// btnSource5
			// 
			this.btnSource5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSource5.Location = new System.Drawing.Point(632, 207);
			this.btnSource5.Name = "btnSource5";
			this.btnSource5.Size = new System.Drawing.Size(90, 23);
			this.btnSource5.TabIndex = 15;
			this.btnSource5.Text = "Durchsuchen";
			this.btnSource5.UseVisualStyleBackColor = true;
			this.btnSource5.Click += new System.EventHandler(this.btnSource5_Click);
			// 
			// btnSource4
			// 
			this.btnSource4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSource4.Location = new System.Drawing.Point(632, 160);
			this.btnSource4.Name = "btnSource4";
			this.btnSource4.Size = new System.Drawing.Size(90, 23);
			this.btnSource4.TabIndex = 14;
			this.btnSource4.Text = "Durchsuchen";
			this.btnSource4.UseVisualStyleBackColor = true;
			this.btnSource4.Click += new System.EventHandler(this.btnSource4_Click);
			// 
			// btnSource3
			// 
			this.btnSource3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSource3.Location = new System.Drawing.Point(632, 113);
			this.btnSource3.Name = "btnSource3";
			this.btnSource3.Size = new System.Drawing.Size(90, 23);
			this.btnSource3.TabIndex = 13;
			this.btnSource3.Text = "Durchsuchen";
			this.btnSource3.UseVisualStyleBackColor = true;
			this.btnSource3.Click += new System.EventHandler(this.btnSource3_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.btnDelete8);
			this.groupBox1.Controls.Add(this.btnDelete7);
			this.groupBox1.Controls.Add(this.btnDelete6);
			this.groupBox1.Controls.Add(this.btnDelete5);
			this.groupBox1.Controls.Add(this.btnDelete4);
			this.groupBox1.Controls.Add(this.btnDelete3);
			this.groupBox1.Controls.Add(this.btnDelete2);
			this.groupBox1.Controls.Add(this.btnDelete1);
			this.groupBox1.Controls.Add(this.btnSource8);
			this.groupBox1.Controls.Add(this.btnSource7);
			this.groupBox1.Controls.Add(this.btnSource6);
			this.groupBox1.Controls.Add(this.btnSource5);
			this.groupBox1.Controls.Add(this.btnSource4);
			this.groupBox1.Controls.Add(this.btnSource3);
			this.groupBox1.Controls.Add(this.btnSource2);
			this.groupBox1.Controls.Add(this.btnSource1);
			this.groupBox1.Location = new System.Drawing.Point(11, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(748, 385);
			this.groupBox1.TabIndex = 24;
			this.groupBox1.TabStop = false;
			// 
			// btnDelete8
			// 
			this.btnDelete8.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelete8.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete8.Image")));
			this.btnDelete8.Location = new System.Drawing.Point(595, 348);
			this.btnDelete8.Name = "btnDelete8";
			this.btnDelete8.Size = new System.Drawing.Size(23, 23);
			this.btnDelete8.TabIndex = 26;
			this.btnDelete8.UseVisualStyleBackColor = true;
			this.btnDelete8.Click += new System.EventHandler(this.btnDelete8_Click);
			// 
			// btnDelete7
			// 
			this.btnDelete7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelete7.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete7.Image")));
			this.btnDelete7.Location = new System.Drawing.Point(595, 301);
			this.btnDelete7.Name = "btnDelete7";
			this.btnDelete7.Size = new System.Drawing.Size(23, 23);
			this.btnDelete7.TabIndex = 25;
			this.btnDelete7.UseVisualStyleBackColor = true;
			this.btnDelete7.Click += new System.EventHandler(this.btnDelete7_Click);
			// 
			// btnDelete6
			// 
			this.btnDelete6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelete6.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete6.Image")));
			this.btnDelete6.Location = new System.Drawing.Point(595, 254);
			this.btnDelete6.Name = "btnDelete6";
			this.btnDelete6.Size = new System.Drawing.Size(23, 23);
			this.btnDelete6.TabIndex = 24;
			this.btnDelete6.UseVisualStyleBackColor = true;
			this.btnDelete6.Click += new System.EventHandler(this.btnDelete6_Click);
			// 
			// btnDelete5
			// 
			this.btnDelete5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelete5.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete5.Image")));
			this.btnDelete5.Location = new System.Drawing.Point(595, 207);
			this.btnDelete5.Name = "btnDelete5";
			this.btnDelete5.Size = new System.Drawing.Size(23, 23);
			this.btnDelete5.TabIndex = 23;
			this.btnDelete5.UseVisualStyleBackColor = true;
			this.btnDelete5.Click += new System.EventHandler(this.btnDelete5_Click);
			// 
			// btnDelete4
			// 
			this.btnDelete4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelete4.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete4.Image")));
			this.btnDelete4.Location = new System.Drawing.Point(595, 160);
			this.btnDelete4.Name = "btnDelete4";
			this.btnDelete4.Size = new System.Drawing.Size(23, 23);
			this.btnDelete4.TabIndex = 22;
			this.btnDelete4.UseVisualStyleBackColor = true;
			this.btnDelete4.Click += new System.EventHandler(this.btnDelete4_Click);
			// 
			// btnDelete3
			// 
			this.btnDelete3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelete3.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete3.Image")));
			this.btnDelete3.Location = new System.Drawing.Point(595, 113);
			this.btnDelete3.Name = "btnDelete3";
			this.btnDelete3.Size = new System.Drawing.Size(23, 23);
			this.btnDelete3.TabIndex = 21;
			this.btnDelete3.UseVisualStyleBackColor = true;
			this.btnDelete3.Click += new System.EventHandler(this.btnDelete3_Click);
			// 
			// btnDelete2
			// 
			this.btnDelete2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelete2.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete2.Image")));
			this.btnDelete2.Location = new System.Drawing.Point(595, 66);
			this.btnDelete2.Name = "btnDelete2";
			this.btnDelete2.Size = new System.Drawing.Size(23, 23);
			this.btnDelete2.TabIndex = 20;
			this.btnDelete2.UseVisualStyleBackColor = true;
			this.btnDelete2.Click += new System.EventHandler(this.btnDelete2_Click);
			// 
			// btnDelete1
			// 
			this.btnDelete1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelete1.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete1.Image")));
			this.btnDelete1.Location = new System.Drawing.Point(595, 19);
			this.btnDelete1.Name = "btnDelete1";
			this.btnDelete1.Size = new System.Drawing.Size(23, 23);
			this.btnDelete1.TabIndex = 19;
			this.btnDelete1.UseVisualStyleBackColor = true;
			this.btnDelete1.Click += new System.EventHandler(this.btnDelete1_Click);
			// 
			// btnSource2
			// 
			this.btnSource2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSource2.Location = new System.Drawing.Point(632, 66);
			this.btnSource2.Name = "btnSource2";
			this.btnSource2.Size = new System.Drawing.Size(90, 23);
			this.btnSource2.TabIndex = 12;
			this.btnSource2.Text = "Durchsuchen";
			this.btnSource2.UseVisualStyleBackColor = true;
			this.btnSource2.Click += new System.EventHandler(this.btnSource2_Click);
			// 
			// btnSource1
			// 
			this.btnSource1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSource1.Location = new System.Drawing.Point(632, 19);
			this.btnSource1.Name = "btnSource1";
			this.btnSource1.Size = new System.Drawing.Size(90, 23);
			this.btnSource1.TabIndex = 11;
			this.btnSource1.Text = "Durchsuchen";
			this.btnSource1.UseVisualStyleBackColor = true;
			this.btnSource1.Click += new System.EventHandler(this.btnSource1_Click);
			// 
			// btnTarget
			// 
			this.btnTarget.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnTarget.Location = new System.Drawing.Point(633, 42);
			this.btnTarget.Name = "btnTarget";
			this.btnTarget.Size = new System.Drawing.Size(90, 23);
			this.btnTarget.TabIndex = 19;
			this.btnTarget.Text = "Durchsuchen";
			this.btnTarget.UseVisualStyleBackColor = true;
			this.btnTarget.Click += new System.EventHandler(this.btnTarget_Click);
			// 
			// textBox9
			// 
			this.textBox9.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox9.Location = new System.Drawing.Point(236, 45);
			this.textBox9.Name = "textBox9";
			this.textBox9.Size = new System.Drawing.Size(336, 20);
			this.textBox9.TabIndex = 8;
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(this.textBox10);
			this.groupBox2.Controls.Add(this.btnTarget);
			this.groupBox2.Controls.Add(this.textBox9);
			this.groupBox2.Location = new System.Drawing.Point(10, 403);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(749, 74);
			this.groupBox2.TabIndex = 25;
			this.groupBox2.TabStop = false;
			// 
			// textBox10
			// 
			this.textBox10.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox10.Location = new System.Drawing.Point(18, 19);
			this.textBox10.Name = "textBox10";
			this.textBox10.ReadOnly = true;
			this.textBox10.Size = new System.Drawing.Size(554, 20);
			this.textBox10.TabIndex = 19;
			// 
			// btnMerge
			// 
			this.btnMerge.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.btnMerge.Location = new System.Drawing.Point(200, 483);
			this.btnMerge.Name = "btnMerge";
			this.btnMerge.Size = new System.Drawing.Size(85, 23);
			this.btnMerge.TabIndex = 22;
			this.btnMerge.Text = "Merge";
			this.btnMerge.UseVisualStyleBackColor = true;
			this.btnMerge.Click += new System.EventHandler(this.btnMerge_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.btnCancel.Location = new System.Drawing.Point(393, 483);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(85, 23);
			this.btnCancel.TabIndex = 23;
			this.btnCancel.Text = "Abbrechen";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// VisCAM_Viewer
			// 
			this.VisCAM_Viewer.AutoSize = true;
			this.VisCAM_Viewer.Location = new System.Drawing.Point(10, 488);
			this.VisCAM_Viewer.Name = "VisCAM_Viewer";
			this.VisCAM_Viewer.Size = new System.Drawing.Size(98, 17);
			this.VisCAM_Viewer.TabIndex = 26;
			this.VisCAM_Viewer.Text = "3D Viewer";
			this.VisCAM_Viewer.UseVisualStyleBackColor = true;
			this.VisCAM_Viewer.CheckedChanged += new System.EventHandler(this.VisCAM_Viewer_CheckedChanged);
			// 
			// STLMerger
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(775, 515);
			this.Controls.Add(this.VisCAM_Viewer);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnMerge);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("this.Icon")));
			this.MaximumSize = new System.Drawing.Size(1024, 549);
			this.MinimumSize = new System.Drawing.Size(783, 549);
			this.Name = "STLMerger";
			this.ShowIcon = false;
			this.Text = "STLMerger";
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
