namespace MMM_GraphEditor
{
    partial class GraphEditorControl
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.checkBoxPosX = new System.Windows.Forms.CheckBox();
            this.checkBoxPosY = new System.Windows.Forms.CheckBox();
            this.checkBoxPosZ = new System.Windows.Forms.CheckBox();
            this.checkBoxRotR = new System.Windows.Forms.CheckBox();
            this.checkBoxRotP = new System.Windows.Forms.CheckBox();
            this.checkBoxRotY = new System.Windows.Forms.CheckBox();
            this.checkBoxEditPos = new System.Windows.Forms.CheckBox();
            this.checkBoxEditPosIp = new System.Windows.Forms.CheckBox();
            this.checkBoxEditRot = new System.Windows.Forms.CheckBox();
            this.checkBoxTrackMarker = new System.Windows.Forms.CheckBox();
            this.checkBoxTrackYZero = new System.Windows.Forms.CheckBox();
            this.comboBoxEulerRotOrder = new System.Windows.Forms.ComboBox();
            this.graphPanel1 = new MMM_GraphEditor.GraphPanel();
            this.frameRuler1 = new MMM_GraphEditor.FrameRuler();
            this.graphPanel2 = new MMM_GraphEditor.GraphPanel();
            this.graphPort1 = new MMM_GraphEditor.GraphPort();
            this.flowLayoutPanel1.SuspendLayout();
            this.graphPanel1.SuspendLayout();
            this.graphPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.checkBoxPosX);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxPosY);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxPosZ);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxRotR);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxRotP);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxRotY);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxEditPos);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxEditPosIp);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxEditRot);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxTrackMarker);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxTrackYZero);
            this.flowLayoutPanel1.Controls.Add(this.comboBoxEulerRotOrder);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(400, 26);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // checkBoxPosX
            // 
            this.checkBoxPosX.AutoSize = true;
            this.checkBoxPosX.ForeColor = System.Drawing.Color.Red;
            this.checkBoxPosX.Name = "checkBoxPosX";
            this.checkBoxPosX.TabIndex = 0;
            this.checkBoxPosX.Text = "X";
            this.checkBoxPosX.UseVisualStyleBackColor = true;
            this.checkBoxPosX.CheckedChanged += new System.EventHandler(this.setting_changed);
            // 
            // checkBoxPosY
            // 
            this.checkBoxPosY.AutoSize = true;
            this.checkBoxPosY.ForeColor = System.Drawing.Color.Green;
            this.checkBoxPosY.Name = "checkBoxPosY";
            this.checkBoxPosY.TabIndex = 1;
            this.checkBoxPosY.Text = "Y";
            this.checkBoxPosY.UseVisualStyleBackColor = true;
            this.checkBoxPosY.CheckedChanged += new System.EventHandler(this.setting_changed);
            // 
            // checkBoxPosZ
            // 
            this.checkBoxPosZ.AutoSize = true;
            this.checkBoxPosZ.ForeColor = System.Drawing.Color.Blue;
            this.checkBoxPosZ.Name = "checkBoxPosZ";
            this.checkBoxPosZ.TabIndex = 2;
            this.checkBoxPosZ.Text = "Z";
            this.checkBoxPosZ.UseVisualStyleBackColor = true;
            this.checkBoxPosZ.CheckedChanged += new System.EventHandler(this.setting_changed);
            // 
            // checkBoxRotR
            // 
            this.checkBoxRotR.AutoSize = true;
            this.checkBoxRotR.ForeColor = System.Drawing.Color.DeepPink;
            this.checkBoxRotR.Name = "checkBoxRotR";
            this.checkBoxRotR.TabIndex = 3;
            this.checkBoxRotR.Text = "R";
            this.checkBoxRotR.UseVisualStyleBackColor = true;
            this.checkBoxRotR.CheckedChanged += new System.EventHandler(this.setting_changed);
            // 
            // checkBoxRotP
            // 
            this.checkBoxRotP.AutoSize = true;
            this.checkBoxRotP.ForeColor = System.Drawing.Color.YellowGreen;
            this.checkBoxRotP.Name = "checkBoxRotP";
            this.checkBoxRotP.TabIndex = 4;
            this.checkBoxRotP.Text = "P";
            this.checkBoxRotP.UseVisualStyleBackColor = true;
            this.checkBoxRotP.CheckedChanged += new System.EventHandler(this.setting_changed);
            // 
            // checkBoxRotY
            // 
            this.checkBoxRotY.AutoSize = true;
            this.checkBoxRotY.ForeColor = System.Drawing.Color.DodgerBlue;
            this.checkBoxRotY.Name = "checkBoxRotY";
            this.checkBoxRotY.TabIndex = 5;
            this.checkBoxRotY.Text = "Y";
            this.checkBoxRotY.UseVisualStyleBackColor = true;
            this.checkBoxRotY.CheckedChanged += new System.EventHandler(this.setting_changed);
            // 
            // checkBoxEditPos
            // 
            this.checkBoxEditPos.AutoSize = true;
            this.checkBoxEditPos.Name = "checkBoxEditPos";
            this.checkBoxEditPos.TabIndex = 6;
            this.checkBoxEditPos.Text = "Edit pos";
            this.checkBoxEditPos.UseVisualStyleBackColor = true;
            this.checkBoxEditPos.CheckedChanged += new System.EventHandler(this.setting_changed);
            // 
            // checkBoxEditPosIp
            // 
            this.checkBoxEditPosIp.AutoSize = true;
            this.checkBoxEditPosIp.Name = "checkBoxEditPosIp";
            this.checkBoxEditPosIp.TabIndex = 7;
            this.checkBoxEditPosIp.Text = "Edit pos IP";
            this.checkBoxEditPosIp.UseVisualStyleBackColor = true;
            this.checkBoxEditPosIp.CheckedChanged += new System.EventHandler(this.setting_changed);
            // 
            // checkBoxEditRot
            // 
            this.checkBoxEditRot.AutoSize = true;
            this.checkBoxEditRot.Name = "checkBoxEditRot";
            this.checkBoxEditRot.TabIndex = 8;
            this.checkBoxEditRot.Text = "Edit rot";
            this.checkBoxEditRot.UseVisualStyleBackColor = true;
            this.checkBoxEditRot.CheckedChanged += new System.EventHandler(this.setting_changed);
            // 
            // checkBoxTrackMarker
            // 
            this.checkBoxTrackMarker.AutoSize = true;
            this.checkBoxTrackMarker.Name = "checkBoxTrackMarker";
            this.checkBoxTrackMarker.TabIndex = 9;
            this.checkBoxTrackMarker.Text = "Track marker";
            this.checkBoxTrackMarker.UseVisualStyleBackColor = true;
            this.checkBoxTrackMarker.CheckedChanged += new System.EventHandler(this.setting_changed);
            // 
            // checkBoxTrackYZero
            // 
            this.checkBoxTrackYZero.AutoSize = true;
            this.checkBoxTrackYZero.Name = "checkBoxTrackYZero";
            this.checkBoxTrackYZero.TabIndex = 10;
            this.checkBoxTrackYZero.Text = "Track Y zero";
            this.checkBoxTrackYZero.UseVisualStyleBackColor = true;
            this.checkBoxTrackYZero.CheckedChanged += new System.EventHandler(this.setting_changed);
            // 
            // comboBoxEulerRotOrder
            // 
            this.comboBoxEulerRotOrder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxEulerRotOrder.Items.AddRange(new object[] {
            "Swing",
            "X-Y-Z order",
            "Euler"});
            this.comboBoxEulerRotOrder.Name = "comboBoxEulerRotOrder";
            this.comboBoxEulerRotOrder.Size = new System.Drawing.Size(100, 20);
            this.comboBoxEulerRotOrder.TabIndex = 11;
            this.comboBoxEulerRotOrder.SelectedIndexChanged += new System.EventHandler(this.setting_changed);
            // 
            // graphPanel1
            // 
            this.graphPanel1.AutoScroll = true;
            this.graphPanel1.Controls.Add(this.frameRuler1);
            this.graphPanel1.Controls.Add(this.graphPanel2);
            this.graphPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphPanel1.Location = new System.Drawing.Point(0, 26);
            this.graphPanel1.Name = "graphPanel1";
            this.graphPanel1.Size = new System.Drawing.Size(400, 274);
            this.graphPanel1.TabIndex = 1;
            this.graphPanel1.Resize += new System.EventHandler(this.panel_resize);
            // 
            // frameRuler1
            // 
            this.frameRuler1.Location = new System.Drawing.Point(0, 0);
            this.frameRuler1.Margin = new System.Windows.Forms.Padding(0);
            this.frameRuler1.Name = "frameRuler1";
            this.frameRuler1.Size = new System.Drawing.Size(300, 30);
            this.frameRuler1.TabIndex = 0;
            // 
            // graphPanel2
            // 
            this.graphPanel2.AutoScroll = true;
            this.graphPanel2.Controls.Add(this.graphPort1);
            this.graphPanel2.Location = new System.Drawing.Point(0, 30);
            this.graphPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.graphPanel2.Name = "graphPanel2";
            this.graphPanel2.Size = new System.Drawing.Size(300, 227);
            this.graphPanel2.TabIndex = 1;
            // 
            // graphPort1
            // 
            this.graphPort1.Location = new System.Drawing.Point(0, 0);
            this.graphPort1.Margin = new System.Windows.Forms.Padding(0);
            this.graphPort1.Name = "graphPort1";
            this.graphPort1.Size = new System.Drawing.Size(100, 100);
            this.graphPort1.TabIndex = 0;
            // 
            // GraphEditorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.graphPanel1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "GraphEditorControl";
            this.Size = new System.Drawing.Size(400, 300);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.graphPanel1.ResumeLayout(false);
            this.graphPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.CheckBox checkBoxPosX;
        private System.Windows.Forms.CheckBox checkBoxPosY;
        private System.Windows.Forms.CheckBox checkBoxPosZ;
        private System.Windows.Forms.CheckBox checkBoxRotR;
        private System.Windows.Forms.CheckBox checkBoxRotP;
        private System.Windows.Forms.CheckBox checkBoxRotY;
        private System.Windows.Forms.CheckBox checkBoxEditPos;
        private System.Windows.Forms.CheckBox checkBoxEditPosIp;
        private System.Windows.Forms.CheckBox checkBoxEditRot;
        private System.Windows.Forms.CheckBox checkBoxTrackMarker;
        private System.Windows.Forms.CheckBox checkBoxTrackYZero;
        private System.Windows.Forms.ComboBox comboBoxEulerRotOrder;
        private GraphPanel graphPanel1;
        private GraphPanel graphPanel2;
        public FrameRuler frameRuler1;
        public GraphPort graphPort1;
    }
}
