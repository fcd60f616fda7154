namespace EIPDIOUtility
{
    partial class Update
    {
        /// <summary>
        /// 必需的設計工具變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置 Managed 資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        /// <summary>
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Update));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tbIP0 = new System.Windows.Forms.TextBox();
			this.tbIP1 = new System.Windows.Forms.TextBox();
			this.tbIP2 = new System.Windows.Forms.TextBox();
			this.tbIP3 = new System.Windows.Forms.TextBox();
			this.tbMAC0 = new System.Windows.Forms.TextBox();
			this.tbMAC1 = new System.Windows.Forms.TextBox();
			this.tbMAC2 = new System.Windows.Forms.TextBox();
			this.tbMAC3 = new System.Windows.Forms.TextBox();
			this.tbMAC4 = new System.Windows.Forms.TextBox();
			this.tbMAC5 = new System.Windows.Forms.TextBox();
			this.tbFileDialog = new System.Windows.Forms.TextBox();
			this.btSelectFile = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.btProgram = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(15, 23);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(62, 12);
			this.label1.TabIndex = 0;
			this.label1.Text = "Available IP";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(6, 54);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(71, 12);
			this.label2.TabIndex = 1;
			this.label2.Text = "MAC Address";
			// 
			// tbIP0
			// 
			this.tbIP0.Font = new System.Drawing.Font("Courier New", 9F);
			this.tbIP0.Location = new System.Drawing.Point(83, 20);
			this.tbIP0.Name = "tbIP0";
			this.tbIP0.Size = new System.Drawing.Size(47, 21);
			this.tbIP0.TabIndex = 1;
			this.tbIP0.TextChanged += new System.EventHandler(this.tbIP0_TextChanged);
			this.tbIP0.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbIP0_KeyPress);
			this.tbIP0.Validated += new System.EventHandler(this.tbIP0_Validated);
			// 
			// tbIP1
			// 
			this.tbIP1.Font = new System.Drawing.Font("Courier New", 9F);
			this.tbIP1.Location = new System.Drawing.Point(136, 20);
			this.tbIP1.Name = "tbIP1";
			this.tbIP1.Size = new System.Drawing.Size(47, 21);
			this.tbIP1.TabIndex = 2;
			this.tbIP1.TextChanged += new System.EventHandler(this.tbIP1_TextChanged);
			this.tbIP1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbIP1_KeyPress);
			this.tbIP1.Validated += new System.EventHandler(this.tbIP1_Validated);
			// 
			// tbIP2
			// 
			this.tbIP2.Font = new System.Drawing.Font("Courier New", 9F);
			this.tbIP2.Location = new System.Drawing.Point(189, 20);
			this.tbIP2.Name = "tbIP2";
			this.tbIP2.Size = new System.Drawing.Size(47, 21);
			this.tbIP2.TabIndex = 3;
			this.tbIP2.TextChanged += new System.EventHandler(this.tbIP2_TextChanged);
			this.tbIP2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbIP2_KeyPress);
			this.tbIP2.Validated += new System.EventHandler(this.tbIP2_Validated);
			// 
			// tbIP3
			// 
			this.tbIP3.Font = new System.Drawing.Font("Courier New", 9F);
			this.tbIP3.Location = new System.Drawing.Point(242, 20);
			this.tbIP3.Name = "tbIP3";
			this.tbIP3.Size = new System.Drawing.Size(47, 21);
			this.tbIP3.TabIndex = 4;
			this.tbIP3.TextChanged += new System.EventHandler(this.tbIP3_TextChanged);
			this.tbIP3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbIP3_KeyPress);
			this.tbIP3.Validated += new System.EventHandler(this.tbIP3_Validated);
			// 
			// tbMAC0
			// 
			this.tbMAC0.Font = new System.Drawing.Font("Courier New", 9F);
			this.tbMAC0.Location = new System.Drawing.Point(83, 51);
			this.tbMAC0.Name = "tbMAC0";
			this.tbMAC0.Size = new System.Drawing.Size(30, 21);
			this.tbMAC0.TabIndex = 5;
			this.tbMAC0.TextChanged += new System.EventHandler(this.tbMAC0_TextChanged);
			this.tbMAC0.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbMAC0_KeyPress);
			this.tbMAC0.Validated += new System.EventHandler(this.tbMAC0_Validated);
			// 
			// tbMAC1
			// 
			this.tbMAC1.Font = new System.Drawing.Font("Courier New", 9F);
			this.tbMAC1.Location = new System.Drawing.Point(119, 51);
			this.tbMAC1.Name = "tbMAC1";
			this.tbMAC1.Size = new System.Drawing.Size(30, 21);
			this.tbMAC1.TabIndex = 6;
			this.tbMAC1.TextChanged += new System.EventHandler(this.tbMAC1_TextChanged);
			this.tbMAC1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbMAC1_KeyPress);
			this.tbMAC1.Validated += new System.EventHandler(this.tbMAC1_Validated);
			// 
			// tbMAC2
			// 
			this.tbMAC2.Font = new System.Drawing.Font("Courier New", 9F);
			this.tbMAC2.Location = new System.Drawing.Point(153, 51);
			this.tbMAC2.Name = "tbMAC2";
			this.tbMAC2.Size = new System.Drawing.Size(30, 21);
			this.tbMAC2.TabIndex = 7;
			this.tbMAC2.TextChanged += new System.EventHandler(this.tbMAC2_TextChanged);
			this.tbMAC2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbMAC2_KeyPress);
			this.tbMAC2.Validated += new System.EventHandler(this.tbMAC2_Validated);
			// 
			// tbMAC3
			// 
			this.tbMAC3.Font = new System.Drawing.Font("Courier New", 9F);
			this.tbMAC3.Location = new System.Drawing.Point(189, 51);
			this.tbMAC3.Name = "tbMAC3";
			this.tbMAC3.Size = new System.Drawing.Size(30, 21);
			this.tbMAC3.TabIndex = 8;
			this.tbMAC3.TextChanged += new System.EventHandler(this.tbMAC3_TextChanged);
			this.tbMAC3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbMAC3_KeyPress);
			this.tbMAC3.Validated += new System.EventHandler(this.tbMAC3_Validated);
			// 
			// tbMAC4
			// 
			this.tbMAC4.Font = new System.Drawing.Font("Courier New", 9F);
			this.tbMAC4.Location = new System.Drawing.Point(225, 51);
			this.tbMAC4.Name = "tbMAC4";
			this.tbMAC4.Size = new System.Drawing.Size(30, 21);
			this.tbMAC4.TabIndex = 9;
			this.tbMAC4.TextChanged += new System.EventHandler(this.tbMAC4_TextChanged);
			this.tbMAC4.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbMAC4_KeyPress);
			this.tbMAC4.Validated += new System.EventHandler(this.tbMAC4_Validated);
			// 
			// tbMAC5
			// 
			this.tbMAC5.Font = new System.Drawing.Font("Courier New", 9F);
			this.tbMAC5.Location = new System.Drawing.Point(259, 51);
			this.tbMAC5.Name = "tbMAC5";
			this.tbMAC5.Size = new System.Drawing.Size(30, 21);
			this.tbMAC5.TabIndex = 10;
			this.tbMAC5.TextChanged += new System.EventHandler(this.tbMAC5_TextChanged);
			this.tbMAC5.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbMAC5_KeyPress);
			this.tbMAC5.Validated += new System.EventHandler(this.tbMAC5_Validated);
			// 
			// tbFileDialog
			// 
			this.tbFileDialog.BackColor = System.Drawing.SystemColors.Control;
			this.tbFileDialog.Font = new System.Drawing.Font("Courier New", 9F);
			this.tbFileDialog.Location = new System.Drawing.Point(83, 79);
			this.tbFileDialog.Name = "tbFileDialog";
			this.tbFileDialog.ReadOnly = true;
			this.tbFileDialog.Size = new System.Drawing.Size(125, 21);
			this.tbFileDialog.TabIndex = 12;
			this.tbFileDialog.TabStop = false;
			// 
			// btSelectFile
			// 
			this.btSelectFile.Location = new System.Drawing.Point(214, 79);
			this.btSelectFile.Name = "btSelectFile";
			this.btSelectFile.Size = new System.Drawing.Size(75, 23);
			this.btSelectFile.TabIndex = 11;
			this.btSelectFile.Text = "Select File";
			this.btSelectFile.UseVisualStyleBackColor = true;
			this.btSelectFile.Click += new System.EventHandler(this.btSelectFile_Click);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(55, 84);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(22, 12);
			this.label3.TabIndex = 5;
			this.label3.Text = "File";
			// 
			// btProgram
			// 
			this.btProgram.Location = new System.Drawing.Point(214, 108);
			this.btProgram.Name = "btProgram";
			this.btProgram.Size = new System.Drawing.Size(75, 23);
			this.btProgram.TabIndex = 13;
			this.btProgram.Text = "Download";
			this.btProgram.UseVisualStyleBackColor = true;
			this.btProgram.Click += new System.EventHandler(this.btProgram_Click);
			// 
			// Update
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(307, 136);
			this.Controls.Add(this.btProgram);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.btSelectFile);
			this.Controls.Add(this.tbFileDialog);
			this.Controls.Add(this.tbIP3);
			this.Controls.Add(this.tbIP2);
			this.Controls.Add(this.tbIP1);
			this.Controls.Add(this.tbMAC5);
			this.Controls.Add(this.tbMAC4);
			this.Controls.Add(this.tbMAC3);
			this.Controls.Add(this.tbMAC2);
			this.Controls.Add(this.tbMAC1);
			this.Controls.Add(this.tbMAC0);
			this.Controls.Add(this.tbIP0);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "Update";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Firmware Download";
			this.Load += new System.EventHandler(this.Programmer_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbIP0;
        private System.Windows.Forms.TextBox tbIP1;
        private System.Windows.Forms.TextBox tbIP2;
        private System.Windows.Forms.TextBox tbIP3;
        private System.Windows.Forms.TextBox tbMAC0;
        private System.Windows.Forms.TextBox tbMAC1;
        private System.Windows.Forms.TextBox tbMAC2;
        private System.Windows.Forms.TextBox tbMAC3;
        private System.Windows.Forms.TextBox tbMAC4;
        private System.Windows.Forms.TextBox tbMAC5;
        private System.Windows.Forms.TextBox tbFileDialog;
        private System.Windows.Forms.Button btSelectFile;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btProgram;
    }
}
