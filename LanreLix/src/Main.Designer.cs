namespace LanreLix
{
    partial class Main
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            this.trackListView = new System.Windows.Forms.ListView();
            this.track_name = new System.Windows.Forms.ColumnHeader();
            this.track_length = new System.Windows.Forms.ColumnHeader();
            this.lb_trackname = new System.Windows.Forms.Label();
            this.cb_repeat = new System.Windows.Forms.CheckBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btn_track_next = new System.Windows.Forms.Button();
            this.btn_pause = new System.Windows.Forms.Button();
            this.btn_track_prev = new System.Windows.Forms.Button();
            this.bindingSource1 = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).BeginInit();
            this.SuspendLayout();
            // 
            // trackBar1
            // 
            this.trackBar1.LargeChange = 1;
            this.trackBar1.Location = new System.Drawing.Point(12, 324);
            this.trackBar1.Maximum = 100;
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.Size = new System.Drawing.Size(335, 45);
            this.trackBar1.TabIndex = 3;
            this.trackBar1.TabStop = false;
            this.trackBar1.MouseCaptureChanged += new System.EventHandler(this.trackBar1_MouseCaptureChanged);
            // 
            // trackListView
            // 
            this.trackListView.Alignment = System.Windows.Forms.ListViewAlignment.Default;
            this.trackListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.track_name,
            this.track_length});
            this.trackListView.FullRowSelect = true;
            this.trackListView.HideSelection = false;
            this.trackListView.Location = new System.Drawing.Point(0, 68);
            this.trackListView.MultiSelect = false;
            this.trackListView.Name = "trackListView";
            this.trackListView.Size = new System.Drawing.Size(359, 250);
            this.trackListView.TabIndex = 4;
            this.trackListView.TabStop = false;
            this.trackListView.UseCompatibleStateImageBehavior = false;
            this.trackListView.View = System.Windows.Forms.View.Details;
            this.trackListView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.trackListView_MouseUp);
            // 
            // track_name
            // 
            this.track_name.Text = "Название";
            this.track_name.Width = 242;
            // 
            // track_length
            // 
            this.track_length.Text = "Длительность";
            this.track_length.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.track_length.Width = 86;
            // 
            // lb_trackname
            // 
            this.lb_trackname.Location = new System.Drawing.Point(12, 356);
            this.lb_trackname.Margin = new System.Windows.Forms.Padding(0);
            this.lb_trackname.Name = "lb_trackname";
            this.lb_trackname.Size = new System.Drawing.Size(335, 30);
            this.lb_trackname.TabIndex = 5;
            this.lb_trackname.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cb_repeat
            // 
            this.cb_repeat.AutoSize = true;
            this.cb_repeat.Location = new System.Drawing.Point(284, 364);
            this.cb_repeat.Name = "cb_repeat";
            this.cb_repeat.Size = new System.Drawing.Size(63, 17);
            this.cb_repeat.TabIndex = 6;
            this.cb_repeat.TabStop = false;
            this.cb_repeat.Text = "Повтор";
            this.cb_repeat.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = global::LanreLix.Properties.Resources.logo;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pictureBox1.Location = new System.Drawing.Point(0, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(359, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            // 
            // btn_track_next
            // 
            this.btn_track_next.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_track_next.BackgroundImage")));
            this.btn_track_next.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btn_track_next.Location = new System.Drawing.Point(233, 392);
            this.btn_track_next.Name = "btn_track_next";
            this.btn_track_next.Size = new System.Drawing.Size(114, 56);
            this.btn_track_next.TabIndex = 2;
            this.btn_track_next.TabStop = false;
            this.btn_track_next.UseVisualStyleBackColor = true;
            this.btn_track_next.Click += new System.EventHandler(this.btn_track_next_Click);
            // 
            // btn_pause
            // 
            this.btn_pause.BackgroundImage = global::LanreLix.Properties.Resources.play;
            this.btn_pause.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btn_pause.Location = new System.Drawing.Point(132, 392);
            this.btn_pause.Name = "btn_pause";
            this.btn_pause.Size = new System.Drawing.Size(95, 56);
            this.btn_pause.TabIndex = 1;
            this.btn_pause.TabStop = false;
            this.btn_pause.UseVisualStyleBackColor = true;
            this.btn_pause.Click += new System.EventHandler(this.btn_pause_Click);
            // 
            // btn_track_prev
            // 
            this.btn_track_prev.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_track_prev.BackgroundImage")));
            this.btn_track_prev.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btn_track_prev.Location = new System.Drawing.Point(12, 392);
            this.btn_track_prev.Name = "btn_track_prev";
            this.btn_track_prev.Size = new System.Drawing.Size(114, 56);
            this.btn_track_prev.TabIndex = 0;
            this.btn_track_prev.TabStop = false;
            this.btn_track_prev.UseVisualStyleBackColor = true;
            this.btn_track_prev.Click += new System.EventHandler(this.btn_track_prev_Click);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(359, 460);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.cb_repeat);
            this.Controls.Add(this.lb_trackname);
            this.Controls.Add(this.trackListView);
            this.Controls.Add(this.trackBar1);
            this.Controls.Add(this.btn_track_next);
            this.Controls.Add(this.btn_pause);
            this.Controls.Add(this.btn_track_prev);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Main";
            this.Text = "GalveTro";
            this.Load += new System.EventHandler(this.Main_Load);
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btn_track_prev;
        private System.Windows.Forms.Button btn_pause;
        private System.Windows.Forms.Button btn_track_next;
        private System.Windows.Forms.TrackBar trackBar1;
        private System.Windows.Forms.BindingSource bindingSource1;
        private System.Windows.Forms.ListView trackListView;
        private System.Windows.Forms.ColumnHeader track_name;
        private System.Windows.Forms.ColumnHeader track_length;
        private System.Windows.Forms.Label lb_trackname;
        private System.Windows.Forms.CheckBox cb_repeat;
        private System.Windows.Forms.PictureBox pictureBox1;
    }
}
