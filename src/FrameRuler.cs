/*
 * Draws a horizontal frame ruler and lets a left click move the scene's marker. Painting fills a
 * dark background and places ticks XF pixels apart, shifted by offset. Every fifth tick is longer,
 * every tenth frame above zero gets a number, and a box showing MarkerPosition is drawn on top.
 * The frame width and scene come from the GraphEditorControl two parents up; if that lookup fails,
 * clicks are ignored and painting uses 12 pixels per frame with no marker. Key presses are passed
 * on to that control's graph port.
 */
using MikuMikuPlugin;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MMM_GraphEditor
{
    public class FrameRuler : UserControl
    {
        private IContainer components;

        // ------ field in control ------
        public float offset;

        public FrameRuler()
        {
            InitializeComponent();
        }

        // マウスクリ時にマーカー移動
        private void mouse_down(object sender, MouseEventArgs e)
        {
            Scene scene = null;
            float XF = 12.0f;
            // If the grandparent is not a GraphEditorControl the cast throws and the click does
            // nothing.
            try
            {
                scene = ((GraphEditorControl)Parent.Parent).Scene;
                XF = ((GraphEditorControl)Parent.Parent).graphPort1.frame_width;
            } catch (Exception) { return; }
            if (e.Button == MouseButtons.Left && scene != null)
            {
                // Frame labelled under the cursor: with XF 12 and offset 30, ticks at 6, 18, 30
                // are frames 2, 3, 4, so x 17 gives (17.5 - 6) / 12 = 0.96, rounded 1, plus 2: frame 3.
                scene.MarkerPosition = (long)Math.Round((e.Location.X + 0.5f - offset % XF) / XF) + (long)Math.Floor(offset / XF);
            }
        }

        // キーダウンをGraphPortに送る
        private void key_down(object sender, PreviewKeyDownEventArgs e)
        {
            // Forwards keys pressed while the ruler has focus; if the lookup fails, the key is
            // dropped.
            try
            {
                ((GraphEditorControl)Parent.Parent).graphPort1.key_down(sender, e);
            } catch (Exception) {}
        }

        // 終了処理
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // 画面描画
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            renderTimeLine(e.Graphics);
        }

        // タイムラインの表示
        private void renderTimeLine(Graphics g)
        {
            g.FillRectangle(
                System.Drawing.Brushes.DarkGray,
                0, 0, Width, Height
                );
            using StringFormat sf = new StringFormat(StringFormatFlags.NoClip);
            sf.Alignment = StringAlignment.Center;

            int XF = 12;
            try
            {
                XF = ((GraphEditorControl)Parent.Parent).graphPort1.frame_width;
            }
            catch (Exception) { }
            bool x10frame;
            bool x5frame;
            float pos;
            int i = 0;
            // With Width 300, XF 12 and offset 0, ticks land at 0, 12, up to 288: 25 ticks.
            while((pos = offset % XF + (i * XF)) < Width)
            {
                int frame_num = (int)Math.Floor(offset / XF) + i;
                // Frame 0 still gets the long tick because 0 % 5 is 0, but it gets no label.
                x10frame = frame_num > 0 && frame_num % 10 == 0;
                x5frame = frame_num % 5 == 0;
                g.DrawLine(
                    x10frame ? Pens.White
                        : x5frame ? Pens.WhiteSmoke
                        : Pens.Gainsboro,
                    pos, Height - (x5frame ? 10 : 5), pos, Height
                    );
                if (x10frame)
                {
                    // The label box is four frames wide and starts two frames left of the tick, so
                    // the centred text sits over it.
                    g.DrawString(
                        frame_num.ToString(), Font, System.Drawing.Brushes.White,
                        new Rectangle((int)pos - 2 * XF, 2, XF * 4, Height), sf
                        );
                }
                i++;
            }
            // Drawn after the ticks so the marker box covers them.
            try
            {
                Scene scene = ((GraphEditorControl)Parent.Parent).Scene;
                if (scene == null) { return; }
                long mp = scene.MarkerPosition;
                // Marker box is three frames wide and centred on the marker's tick: mp 10, XF 12
                // and offset 0 give x 102 to 138.
                Rectangle rect = new Rectangle(
                    (int)(offset % XF + (mp - Math.Floor(offset / XF) - 1.5) * XF),
                    14, XF * 3, 14
                );
                g.FillRectangle(
                    System.Drawing.Brushes.YellowGreen,
                    rect
                );
                g.DrawString(
                    mp.ToString(), Font, System.Drawing.Brushes.Black, rect, sf
                );
            } catch ( Exception) { }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "FrameRuler";
            this.Size = new System.Drawing.Size(300, 30);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mouse_down);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.key_down);
            this.ResumeLayout(false);
        }
    }
}
