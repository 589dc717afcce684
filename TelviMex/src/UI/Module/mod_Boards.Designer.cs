namespace TelviMex.UI.Module
{
    partial class mod_Boards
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
            this.wv_Boards = new Microsoft.Web.WebView2.WinForms.WebView2();
            ((System.ComponentModel.ISupportInitialize)(this.wv_Boards)).BeginInit();
            this.SuspendLayout();
            // 
            // wv_Boards
            // 
            this.wv_Boards.AllowExternalDrop = true;
            this.wv_Boards.CreationProperties = null;
            this.wv_Boards.DefaultBackgroundColor = System.Drawing.Color.White;
            this.wv_Boards.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wv_Boards.Location = new System.Drawing.Point(0, 0);
            this.wv_Boards.Name = "wv_Boards";
            this.wv_Boards.Size = new System.Drawing.Size(914, 685);
            this.wv_Boards.TabIndex = 0;
            this.wv_Boards.ZoomFactor = 1D;
            // 
            // mod_Boards
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wv_Boards);
            this.Name = "mod_Boards";
            this.Size = new System.Drawing.Size(914, 685);
            this.Load += new System.EventHandler(this.mod_Boards_Load);
            ((System.ComponentModel.ISupportInitialize)(this.wv_Boards)).EndInit();
            this.ResumeLayout(false);
        }

        private Microsoft.Web.WebView2.WinForms.WebView2 wv_Boards;
    }
}
