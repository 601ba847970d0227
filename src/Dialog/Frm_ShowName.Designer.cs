namespace Calleno.MMICommon.Dialog
{
    sealed partial class Frm_ShowName
    {
        private System.ComponentModel.IContainer components = null;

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
            this.m_lblXMLFilenameHint = new System.Windows.Forms.Label();
            this.m_lblFenunameHint = new System.Windows.Forms.Label();
            this.m_lblBrowserPath = new System.Windows.Forms.Label();
            this.m_lblFenuName = new System.Windows.Forms.Label();
            this.m_btnCpyXMLName = new System.Windows.Forms.Button();
            this.m_btnCpyFenuname = new System.Windows.Forms.Button();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_lblXMLNameHint = new System.Windows.Forms.Label();
            this.m_lblXMLFilePathHint = new System.Windows.Forms.Label();
            this.m_lblBrowserName = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.SuspendLayout();
            // 
            // m_lblXMLFilenameHint
            // 
            this.m_lblXMLFilenameHint.AutoSize = true;
            this.m_lblXMLFilenameHint.Font = new System.Drawing.Font("PMingLiU", 12F);
            this.m_lblXMLFilenameHint.Location = new System.Drawing.Point(6, 24);
            this.m_lblXMLFilenameHint.Name = "m_lblXMLFilenameHint";
            this.m_lblXMLFilenameHint.Size = new System.Drawing.Size(106, 16);
            this.m_lblXMLFilenameHint.TabIndex = 0;
            this.m_lblXMLFilenameHint.Text = "XML Filename:";
            // 
            // m_lblFenunameHint
            // 
            this.m_lblFenunameHint.AutoSize = true;
            this.m_lblFenunameHint.Font = new System.Drawing.Font("PMingLiU", 12F);
            this.m_lblFenunameHint.Location = new System.Drawing.Point(6, 18);
            this.m_lblFenunameHint.Name = "m_lblFenunameHint";
            this.m_lblFenunameHint.Size = new System.Drawing.Size(84, 16);
            this.m_lblFenunameHint.TabIndex = 1;
            this.m_lblFenunameHint.Text = "Fenu Name:";
            // 
            // m_lblBrowserPath
            // 
            this.m_lblBrowserPath.AutoSize = true;
            this.m_lblBrowserPath.Font = new System.Drawing.Font("PMingLiU", 11F);
            this.m_lblBrowserPath.Location = new System.Drawing.Point(54, 59);
            this.m_lblBrowserPath.Name = "m_lblBrowserPath";
            this.m_lblBrowserPath.Size = new System.Drawing.Size(0, 15);
            this.m_lblBrowserPath.TabIndex = 2;
            // 
            // m_lblFenuName
            // 
            this.m_lblFenuName.AutoSize = true;
            this.m_lblFenuName.Font = new System.Drawing.Font("PMingLiU", 12F, System.Drawing.FontStyle.Bold);
            this.m_lblFenuName.ForeColor = System.Drawing.Color.Purple;
            this.m_lblFenuName.Location = new System.Drawing.Point(101, 18);
            this.m_lblFenuName.Name = "m_lblFenuName";
            this.m_lblFenuName.Size = new System.Drawing.Size(0, 16);
            this.m_lblFenuName.TabIndex = 3;
            // 
            // m_btnCpyXMLName
            // 
            this.m_btnCpyXMLName.Font = new System.Drawing.Font("PMingLiU", 12F);
            this.m_btnCpyXMLName.Location = new System.Drawing.Point(477, 77);
            this.m_btnCpyXMLName.Name = "m_btnCpyXMLName";
            this.m_btnCpyXMLName.Size = new System.Drawing.Size(145, 27);
            this.m_btnCpyXMLName.TabIndex = 4;
            this.m_btnCpyXMLName.Text = "copy xml name";
            this.m_btnCpyXMLName.UseVisualStyleBackColor = true;
            this.m_btnCpyXMLName.Click += new System.EventHandler(this.m_btnCpyXMLName_Click);
            // 
            // m_btnCpyFenuname
            // 
            this.m_btnCpyFenuname.Font = new System.Drawing.Font("PMingLiU", 12F);
            this.m_btnCpyFenuname.Location = new System.Drawing.Point(477, 13);
            this.m_btnCpyFenuname.Name = "m_btnCpyFenuname";
            this.m_btnCpyFenuname.Size = new System.Drawing.Size(145, 27);
            this.m_btnCpyFenuname.TabIndex = 5;
            this.m_btnCpyFenuname.Text = "copy fenu name";
            this.m_btnCpyFenuname.UseVisualStyleBackColor = true;
            this.m_btnCpyFenuname.Click += new System.EventHandler(this.m_btnCpyFenuname_Click);
            // 
            // m_btnOK
            // 
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnOK.Location = new System.Drawing.Point(26, 188);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new System.Drawing.Size(638, 30);
            this.m_btnOK.TabIndex = 6;
            this.m_btnOK.Text = "OK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_lblXMLNameHint);
            this.groupBox1.Controls.Add(this.m_lblXMLFilePathHint);
            this.groupBox1.Controls.Add(this.m_btnCpyXMLName);
            this.groupBox1.Controls.Add(this.m_lblBrowserName);
            this.groupBox1.Controls.Add(this.m_lblXMLFilenameHint);
            this.groupBox1.Controls.Add(this.m_lblBrowserPath);
            this.groupBox1.Location = new System.Drawing.Point(26, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(638, 117);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            // 
            // m_lblXMLNameHint
            // 
            this.m_lblXMLNameHint.AutoSize = true;
            this.m_lblXMLNameHint.Font = new System.Drawing.Font("PMingLiU", 11F);
            this.m_lblXMLNameHint.Location = new System.Drawing.Point(6, 89);
            this.m_lblXMLNameHint.Name = "m_lblXMLNameHint";
            this.m_lblXMLNameHint.Size = new System.Drawing.Size(44, 15);
            this.m_lblXMLNameHint.TabIndex = 5;
            this.m_lblXMLNameHint.Text = "Name:";
            // 
            // m_lblXMLFilePathHint
            // 
            this.m_lblXMLFilePathHint.AutoSize = true;
            this.m_lblXMLFilePathHint.Font = new System.Drawing.Font("PMingLiU", 11F);
            this.m_lblXMLFilePathHint.Location = new System.Drawing.Point(6, 59);
            this.m_lblXMLFilePathHint.Name = "m_lblXMLFilePathHint";
            this.m_lblXMLFilePathHint.Size = new System.Drawing.Size(36, 15);
            this.m_lblXMLFilePathHint.TabIndex = 4;
            this.m_lblXMLFilePathHint.Text = "Path:";
            // 
            // m_lblBrowserName
            // 
            this.m_lblBrowserName.AutoSize = true;
            this.m_lblBrowserName.Font = new System.Drawing.Font("PMingLiU", 11F, System.Drawing.FontStyle.Bold);
            this.m_lblBrowserName.ForeColor = System.Drawing.Color.Purple;
            this.m_lblBrowserName.Location = new System.Drawing.Point(54, 89);
            this.m_lblBrowserName.Name = "m_lblBrowserName";
            this.m_lblBrowserName.Size = new System.Drawing.Size(0, 15);
            this.m_lblBrowserName.TabIndex = 3;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.m_lblFenunameHint);
            this.groupBox2.Controls.Add(this.m_btnCpyFenuname);
            this.groupBox2.Controls.Add(this.m_lblFenuName);
            this.groupBox2.Location = new System.Drawing.Point(26, 127);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(638, 49);
            this.groupBox2.TabIndex = 8;
            this.groupBox2.TabStop = false;
            // 
            // Frm_ShowName
            // 
            this.AcceptButton = this.m_btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(676, 235);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.Name = "Frm_ShowName";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Shown += new System.EventHandler(this.Frm_ShowName_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Frm_ShowName_FormClosed);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label m_lblXMLFilenameHint;
        private System.Windows.Forms.Label m_lblFenunameHint;
        private System.Windows.Forms.Label m_lblBrowserPath;
        private System.Windows.Forms.Label m_lblFenuName;
        private System.Windows.Forms.Button m_btnCpyXMLName;
        private System.Windows.Forms.Button m_btnCpyFenuname;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label m_lblBrowserName;
        private System.Windows.Forms.Label m_lblXMLNameHint;
        private System.Windows.Forms.Label m_lblXMLFilePathHint;
        private System.Windows.Forms.GroupBox groupBox2;
    }
}
