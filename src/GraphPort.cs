/*
 * Draws and edits the motion curves of one bone's selected layer as a scrollable graph in a
 * MikuMikuMoving plugin. Each paint recomputes the value range, resizes the control, draws the
 * frame grid, then walks the layer's key frames left to right. For each key it plots position
 * values, Euler rotation curves and position interpolation handles, and records which point lies
 * under the mouse. The mouse handlers act on that recorded point: a left drag rewrites the key
 * frame, and also the live motion when the marker is on it, while a right drag scrolls the two
 * host panels. The control expects to sit inside an inner panel, inside an outer panel, inside the
 * editor control; it finds each through Parent and caches it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using MikuMikuPlugin;
using MikuMikuMoving.Plugin;
using DxMath;
using System.Collections.Generic;

using Bone = MikuMikuMoving.Plugin.Bone;
using MotionLayer = MikuMikuMoving.Plugin.MotionLayer;


namespace MMM_GraphEditor
{


    public partial class GraphPort : UserControl
    {
        /// <summary>
        /// Width used for the curve pens; it is read once when Graph_Pens is built, so changing it
        /// later does not change those pens.
        /// </summary>
        public static float Graph_PenSize = 2;

        /// <summary>
        /// Pen for the interpolation handle lines and their square marks.
        /// </summary>
        public static Pen Ip_Pen = Pens.Black;

        /// <summary>
        /// Colours, brushes and pens are indexed by IDX_POS_X through IDX_ROT_Y, so entries 0–5
        /// colour X, Y, Z, roll, pitch and yaw in that order.
        /// </summary>
        public static Color[] Graph_Colors = {
                                              Color.Red,
                                              Color.Green,
                                              Color.Blue,
                                              Color.DeepPink,
                                              Color.YellowGreen,
                                              Color.DodgerBlue
                                          };

        /// <summary>
        /// Used to fill key markers and rotation curve pixels, with the same index as the curve
        /// type.
        /// </summary>
        public static Brush[] Graph_Brushes = {
                                              Brushes.Red,
                                              Brushes.Green,
                                              Brushes.Blue,
                                              Brushes.DeepPink,
                                              Brushes.YellowGreen,
                                              Brushes.DodgerBlue
                                          };

        /// <summary>
        /// Static initializers run in textual order, so Graph_Brushes and Graph_PenSize already
        /// hold their values when these pens are made.
        /// </summary>
        public static Pen[] Graph_Pens = {
	                                    new Pen(Graph_Brushes[0], Graph_PenSize),
	                                    new Pen(Graph_Brushes[1], Graph_PenSize),
	                                    new Pen(Graph_Brushes[2], Graph_PenSize),
	                                    new Pen(Graph_Brushes[3], Graph_PenSize),
	                                    new Pen(Graph_Brushes[4], Graph_PenSize),
	                                    new Pen(Graph_Brushes[5], Graph_PenSize)
	                                };

        /// <summary>
        /// Half-transparent yellow ring drawn around the hovered or dragged point.
        /// </summary>
        public static Pen Graph_Selected_Pen = new Pen(new SolidBrush(Color.FromArgb(128, 255, 255, 0)), 4);

        /// <summary>
        /// Index sets for iterating the position axes. The constants are compile-time values, so
        /// declaring them further down is fine.
        /// </summary>
        public static IEnumerable<int> XYZ = new int[] { IDX_POS_X, IDX_POS_Y, IDX_POS_Z };
        /// <summary>
        /// Rotation indices 3–5; subtracting IDX_ROT_R turns them into Euler vector components 0–2.
        /// </summary>
        public static IEnumerable<int> RPY = new int[] { IDX_ROT_R, IDX_ROT_P, IDX_ROT_Y };
        /// <summary>
        /// All six curve indices, positions first, then rotations.
        /// </summary>
        public static IEnumerable<int> XYZRPY = new int[] { IDX_POS_X, IDX_POS_Y, IDX_POS_Z, IDX_ROT_R, IDX_ROT_P, IDX_ROT_Y };

        /// <summary>
        /// Curve type indices. They index Graph_Brushes, render_flags and a Vector3 after offset,
        /// and serve as GraphPoint.Type.
        /// </summary>
        public const int IDX_POS_X = 0;
        public const int IDX_POS_Y = 1;
        public const int IDX_POS_Z = 2;

        /// <summary>
        /// Rotation curve types: roll, pitch and yaw, dragged about the bone's local X, Y and Z
        /// axes respectively.
        /// </summary>
        public const int IDX_ROT_R = 3;
        public const int IDX_ROT_P = 4;
        public const int IDX_ROT_Y = 5;

        /// <summary>
        /// Interpolation handle types. For position axis i (0–2), the A handle is IDX_POS_IXA + i*2
        /// and the B handle is one more, e.g. the Y axis gives 8 and 9.
        /// </summary>
        public const int IDX_POS_IXA = 6;
        public const int IDX_POS_IXB = 7;
        public const int IDX_POS_IYA = 8;
        public const int IDX_POS_IYB = 9;
        public const int IDX_POS_IZA = 10;
        public const int IDX_POS_IZB = 11;

        /// <summary>
        /// Indices into edit_flags, choosing which kinds of point can be picked and dragged.
        /// </summary>
        public const int IDX_EDIT_POS = 0;
        public const int IDX_EDIT_POS_IP = 1;
        public const int IDX_EDIT_ROT = 2;

        // configs
        public int center_marker_padding = 36;

        /// <summary>
        /// Pixels left blank above the highest value and below the lowest; the control height is
        /// graph_height plus twice this.
        /// </summary>
        public int graph_padding = 30;
        /// <summary>
        /// Horizontal pixels per frame; frame n sits at x = n * frame_width.
        /// </summary>
        public int frame_width = 12;
        /// <summary>
        /// Pixel height of the value range, recomputed on every paint as (graph_max - graph_min) *
        /// graph_scale.
        /// </summary>
        public float graph_height = 20;
        /// <summary>
        /// Zoom clamps this between 3 and 800.
        /// </summary>
        public float graph_scale = 10; // pixel per unit
        /// <summary>
        /// Multiplies radians before they are mapped through graph_Y, so the rotation curves share
        /// the position scale.
        /// </summary>
        public float rot_scale = 1; // unit per rad
        /// <summary>
        /// Side length in pixels of an interpolation handle square.
        /// </summary>
        public float ip_mark_size = 4;

        // logical properties
        private bool graph_move_mode = false;
        /// <summary>
        /// Set while the left button is held; mouse_move edits key_move_target only in this mode.
        /// </summary>
        private bool key_move_mode = false;

        /// <summary>
        /// Cursor position where the right-drag scroll began; each move scrolls by the offset from
        /// here.
        /// </summary>
        private Point graph_move_start_pos = new Point(0, 0);
        /// <summary>
        /// Cursor position where the left drag began; rotation drags measure their angle from this
        /// Y.
        /// </summary>
        private Point key_move_start_pos = new Point(0, 0);

        /// <summary>
        /// Last cursor position. Painting hit-tests against it, so key_pointed reflects where the
        /// mouse was at the last paint.
        /// </summary>
        public Point cur_mouse_pos = new Point(0, 0);
        /// <summary>
        /// The point being dragged. Each paint replaces it with a fresh GraphPoint for the same
        /// type and frame, so its pixel position and Frame object stay current.
        /// </summary>
        public GraphPort.GraphPoint key_move_target;

        /// <summary>
        /// When true, ip_val clamps a dragged handle's Y to 0–128; when false, only X is clamped.
        /// </summary>
        public bool ip_val_limit = true;

        /// <summary>
        /// Cached host controls, filled lazily by the properties below.
        /// </summary>
        private GraphPanel _panel_inner;
        private GraphPanel _panel_outer;
        private GraphEditorControl _main_control;

        /// <summary>
        /// Rotation of the dragged key when the drag began; rotation drags compose onto this value
        /// instead of the previous step's result.
        /// </summary>
        private Quaternion key_move_orig_rot;
        private System.ComponentModel.IContainer components;

        private MikuMikuPlugin.Scene scene;
        /// <summary>
        /// Value range of the graph, set by autoSetGraphRange; graph_min maps to the bottom of the
        /// plotted area.
        /// </summary>
        public float graph_max = 0;
        public float graph_min = 0;

        /// <summary>
        /// Highest frame to show, the later of the marker and the last key; it sets the control
        /// width.
        /// </summary>
        public long max_frame = 0;

        /// <summary>
        /// The edited layer and its bone, chosen by updateTarget; drawing and editing do nothing
        /// useful while these are null.
        /// </summary>
        public MotionLayer target_layer = null;
        public Bone target_bone = null;

        /// <summary>
        /// Rotation from world axes onto the bone's local axis, and its conjugate, used to show
        /// rotations in the bone's local frame.
        /// </summary>
        public Quaternion target_local_rot;
        public Quaternion target_local_rot_rev;

        /// <summary>
        /// Thrown while drawing a rotation curve once it passes the right edge of the visible area;
        /// renderGraph catches it and stops walking the keys.
        /// </summary>
        public class OutOfViewPort : Exception
        { }

        /// <summary>
        /// Only designer setup happens here; the scene and the layer are supplied later through
        /// Scene.
        /// </summary>
        public GraphPort()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Zooms by 20% per wheel notch and rescales the vertical scroll offset so the view stays
        /// roughly in place.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            // e.Delta / 120 is integer division. A delta of 120 gives 1.2 and a delta of -120
            // gives 0.8; a partial delta such as 60 gives 0, so the ratio is 1.
            float ratio = (e.Delta / 120 * 0.2f) + 1;
            // AutoScrollPosition reads back negative, so it is negated to get the positive offset
            // that the setter expects.
            int prev_top = -PanelInner.AutoScrollPosition.Y;
            this.Zoom(ratio);
            PanelInner.AutoScrollPosition = new Point(PanelInner.AutoScrollPosition.X, (int)(prev_top * ratio));
        }

        /// <summary>
        /// Multiplies the pixels-per-unit scale, clamps it to 3..800, and repaints. The repaint
        /// recomputes graph_height and the control height from the new scale.
        /// </summary>
        public void Zoom(float i)
        {
            int min = 3;
            int max = 800;

            graph_scale *= i;
            if (graph_scale > max)
                graph_scale = max;
            if (graph_scale < min)
                graph_scale = min;

            Refresh();
        }

        /// <summary>
        /// The inner panel is the direct parent and carries the vertical scrolling.
        /// </summary>
        protected GraphPanel PanelInner
        {
            get
            {
                if (_panel_inner != null)
                    return _panel_inner;
                return _panel_inner = (GraphPanel)Parent;
            }
        }

        /// <summary>
        /// The outer panel is the inner panel's parent and carries the horizontal scrolling.
        /// </summary>
        protected GraphPanel PanelOuter
        {
            get
            {
                if (_panel_outer != null)
                    return _panel_outer;
                if (PanelInner == null) return null;
                return _panel_outer = (GraphPanel)PanelInner.Parent;
            }
        }

        /// <summary>
        /// The editor control above the outer panel supplies config and the frame ruler.
        /// </summary>
        protected GraphEditorControl MainControl
        {
            get
            {
                if (_main_control != null)
                    return _main_control;
                if (PanelOuter == null) return null;
                return _main_control = (GraphEditorControl)PanelOuter.Parent;
            }
        }

        protected FrameRuler frameRuler()
        {
            if (MainControl == null)
                return null;
            return MainControl.frameRuler1;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            fitSize();
        }

        /// <summary>
        /// Makes the inner panel wider than this control by one vertical scrollbar, so that
        /// scrollbar sits beside the graph, and keeps the ruler as wide as the graph. Any
        /// exception, such as one raised by a parent that is not set yet, is swallowed.
        /// </summary>
        public void fitSize()
        {
            try
            {
                PanelInner.Width = this.Width + SystemInformation.VerticalScrollBarWidth;
                // Leaves 30 pixels plus the horizontal scrollbar height of the outer panel free.
                PanelInner.Height = PanelOuter.Height - 30 - SystemInformation.HorizontalScrollBarHeight;

                frameRuler().Width = this.Width;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// A right press begins panel scrolling. A left press takes the point found under the
        /// cursor during the last paint as the drag target.
        /// </summary>
        private void mouse_down(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            { // start panel dragging mode
                graph_move_mode = true;
                graph_move_start_pos = e.Location;
            }

            if (e.Button == MouseButtons.Left)
            {
                key_move_mode = true;
                key_move_start_pos = e.Location;
                key_move_target = key_pointed;
                // At the marker frame the drag turns the live rotation, which is what is drawn.
                if (key_move_target != null)
                    key_move_orig_rot = scene.MarkerPosition == key_pointed.Frame.FrameNumber ? target_layer.CurrentLocalMotion.Rotation : key_pointed.Frame.Quaternion;
            }
        }

        /// <summary>
        /// Releasing either button ends its mode; releasing the left one also drops the drag
        /// target, so the highlight falls back to the hovered point.
        /// </summary>
        private void mouse_up(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            { // stop panel dragging mode
                graph_move_mode = false;
            }

            if (e.Button == MouseButtons.Left)
            {
                key_move_mode = false;
                key_move_target = null;
            }
        }

        /// <summary>
        /// Stores the cursor for the next paint's hit test, scrolls while right-dragging, and
        /// rewrites the target key while left-dragging.
        /// </summary>
        private void mouse_move(object sender, MouseEventArgs e)
        {
            cur_mouse_pos = e.Location;

            if (graph_move_mode)
            {
                // Scrolls by the cursor's offset from the drag start: moving 10 pixels up scrolls
                // the inner panel 10 pixels further down.
                PanelInner.AutoScrollPosition = new Point(-PanelInner.AutoScrollPosition.X,
                                                          -PanelInner.AutoScrollPosition.Y - e.Location.Y + graph_move_start_pos.Y);

                // Horizontal drag goes to the outer panel, which holds the time axis.
                PanelOuter.AutoScrollPosition = new Point(-PanelOuter.AutoScrollPosition.X - e.Location.X + graph_move_start_pos.X,
                                                           -PanelOuter.AutoScrollPosition.Y);
            }
            if (key_move_mode && key_move_target != null)
            {
                // fd is the key's own frame object; interpolation cases write into it directly
                // before its values are copied into newFd.
                CMotionFrameData fd = key_move_target.Frame;
                // do modify
                Vector3 target_pos = fd.Position;
                Quaternion target_quaternion = fd.Quaternion;
                bool shouldChangeRot = false;
                Vector3 RotTargetAxis = new Vector3(0, 0, 0);

                // At the marker frame the live motion is what is drawn, so edits start from it and
                // the axes not being dragged keep their live values.
                if (scene.MarkerPosition == fd.FrameNumber)
                {
                    MotionData current = target_layer.CurrentLocalMotion;
                    target_pos = current.Move;
                    target_quaternion = current.Rotation;
                }

                switch (key_move_target.Type)
                {
                    // Position cases set the axis to the value under the cursor, inverting
                    // graph_Y.
                    case GraphPort.IDX_POS_X:
                        target_pos.X = pos_val_from_graph_Y(e.Location.Y);
                        break;
                    case GraphPort.IDX_POS_Y:
                        target_pos.Y = pos_val_from_graph_Y(e.Location.Y);
                        break;
                    case GraphPort.IDX_POS_Z:
                        target_pos.Z = pos_val_from_graph_Y(e.Location.Y);
                        break;
                    // Rotation cases only choose the bone's local axis here; the angle comes from
                    // the vertical drag distance below.
                    case GraphPort.IDX_ROT_R:
                        shouldChangeRot = true;
                        RotTargetAxis = target_bone.LocalAxisX;
                        break;
                    case GraphPort.IDX_ROT_P:
                        shouldChangeRot = true;
                        RotTargetAxis = target_bone.LocalAxisY;
                        break;
                    case GraphPort.IDX_ROT_Y:
                        shouldChangeRot = true;
                        RotTargetAxis = target_bone.LocalAxisZ;
                        break;
                    // Handle cases convert the cursor into a 0–128 handle point relative to the
                    // segment from PrevFrame to this key.
                    case GraphPort.IDX_POS_IXA:
                        fd.InterpolXA = ip_val(e.Location, IDX_POS_X, fd, key_move_target.PrevFrame);
                        break;
                    case GraphPort.IDX_POS_IXB:
                        fd.InterpolXB = ip_val(e.Location, IDX_POS_X, fd, key_move_target.PrevFrame);
                        break;
                    case GraphPort.IDX_POS_IYA:
                        fd.InterpolYA = ip_val(e.Location, IDX_POS_Y, fd, key_move_target.PrevFrame);
                        break;
                    case GraphPort.IDX_POS_IYB:
                        fd.InterpolYB = ip_val(e.Location, IDX_POS_Y, fd, key_move_target.PrevFrame);
                        break;
                    case GraphPort.IDX_POS_IZA:
                        fd.InterpolZA = ip_val(e.Location, IDX_POS_Z, fd, key_move_target.PrevFrame);
                        break;
                    case GraphPort.IDX_POS_IZB:
                        fd.InterpolZB = ip_val(e.Location, IDX_POS_Z, fd, key_move_target.PrevFrame);
                        break;
                }

                if (shouldChangeRot)
                {
                    // rot_val_from_graph_Y is linear, so this is (current Y - start Y) /
                    // graph_scale / rot_scale; dragging 20 pixels down at scale 10 and rot_scale 1
                    // gives 2 radians.
                    float offset = rot_val_from_graph_Y(key_move_start_pos.Y) - rot_val_from_graph_Y(e.Location.Y);
                    // Applies the inverse of that axis rotation to the rotation saved at drag
                    // start, so the result depends only on the total drag and not on the number of
                    // move events.
                    target_quaternion = Quaternion.Multiply(key_move_orig_rot, Quaternion.Invert(Quaternion.Normalize(Quaternion.RotationAxis(RotTargetAxis, offset))));
                }

                // Builds a replacement key at the same frame number and copies all eight
                // interpolation points from fd, so handle edits made above are kept.
                MotionFrameData newFd = new MotionFrameData(fd.FrameNumber, target_pos, target_quaternion);
                newFd.InterpolRA = fd.InterpolRA;
                newFd.InterpolRB = fd.InterpolRB;
                newFd.InterpolXA = fd.InterpolXA;
                newFd.InterpolXB = fd.InterpolXB;
                newFd.InterpolYA = fd.InterpolYA;
                newFd.InterpolYB = fd.InterpolYB;
                newFd.InterpolZA = fd.InterpolZA;
                newFd.InterpolZB = fd.InterpolZB;
                target_layer.Frames.AddKeyFrame(newFd);

                if (scene.MarkerPosition == fd.FrameNumber)
                { // refresh current motion data
                    // Keeps the live pose in step with the rewritten key at the marker, since
                    // drawing and range use the live pose there.
                    target_layer.CurrentLocalMotion = new MotionData(target_pos, target_quaternion);
                }
            }
        }

        /// <summary>
        /// Right and Left step the marker one frame, C scrolls the marker into view on both axes,
        /// Enter keys the live pose at the marker.
        /// </summary>
        public void key_down(object sender, PreviewKeyDownEventArgs e)
        {
            // Keeps the arrow keys here instead of moving the focus to the next control.
            e.IsInputKey = true;
            if (scene == null)
                return;

            switch (e.KeyCode)
            {
                case Keys.Right:
                    scene.MarkerPosition += 1;
                    centerMarker();
                    break;
                case Keys.Left:
                    scene.MarkerPosition -= 1;
                    centerMarker();
                    break;
                // Forced centering ignores the config tracking switches that centerMarker applies.
                case Keys.C:
                    centerMarkerForce();
                    break;

                case Keys.Enter:
                    // add key
                    if (target_bone == null) break;
                    if (target_layer == null) break;
                    {
                        // The new key takes the live move and rotation; if a key already exists at
                        // the marker frame, its interpolation is copied onto the new key,
                        // otherwise the new key keeps its own defaults.
                        MotionData current = target_layer.CurrentLocalMotion;
                        MotionFrameData frame = new MotionFrameData(scene.MarkerPosition, current.Move, current.Rotation);
                        foreach (MotionFrameData fd in target_layer.Frames)
                        {
                            if (fd.FrameNumber == scene.MarkerPosition)
                            { // get adjacent interpolate
                                frame.InterpolRA = fd.InterpolRA;
                                frame.InterpolRB = fd.InterpolRB;
                                frame.InterpolXA = fd.InterpolXA;
                                frame.InterpolXB = fd.InterpolXB;
                                frame.InterpolYA = fd.InterpolYA;
                                frame.InterpolYB = fd.InterpolYB;
                                frame.InterpolZA = fd.InterpolZA;
                                frame.InterpolZB = fd.InterpolZB;
                                break;
                            }
                        }
                        target_layer.Frames.AddKeyFrame(frame);
                    }
                    break;
                default:
                    Trace.WriteLine("Unknown key event: " + e.KeyCode);
                    break;
            }
        }

        /// <summary>
        /// Scrolls horizontally when the marker is near an edge and then centres the zero line
        /// vertically, regardless of config.
        /// </summary>
        public void centerMarkerForce()
        {
            centerMarkerHorizonal();
            centerMarkerVirtical();
        }

        /// <summary>
        /// Used after each marker step; each axis is followed only when its config switch is on.
        /// </summary>
        public void centerMarker()
        {
            if (MainControl == null)
                return;

            if (config.track_marker)
            {
                centerMarkerHorizonal();
            }

            if (config.track_yzero)
            {
                centerMarkerVirtical();
            }

        }

        /// <summary>
        /// Scrolls the outer panel only when the marker comes within center_marker_padding of an
        /// edge.
        /// </summary>
        public void centerMarkerHorizonal()
        {
            if (scene == null) return;
            if (PanelOuter == null) return;

            int scroll_pos = -PanelOuter.AutoScrollPosition.X;

            // With frame_width 12 and padding 36, marker 10 lies at x 120; if the view starts at
            // 100, 84 < 100, so the view moves to start at 84.
            if (scene.MarkerPosition * frame_width - center_marker_padding < scroll_pos)
            { // overflow to start
                PanelOuter.AutoScrollPosition = new Point((int)(scene.MarkerPosition * frame_width - center_marker_padding), 0);
            }
            else if (scene.MarkerPosition * frame_width + center_marker_padding > scroll_pos + PanelOuter.Width)
            { // overflow to end
                // With a 400-pixel panel at scroll 0, marker 35 gives 420 + 36 > 400, so the view
                // moves to 420 - 400 + 36 = 56, leaving the padding on the right.
                PanelOuter.AutoScrollPosition = new Point((int)((scene.MarkerPosition * frame_width) - PanelOuter.Width + center_marker_padding), 0);
            }
        }

        /// <summary>
        /// Scrolls the inner panel so the zero-value line is at its vertical middle; if graph_Y(0)
        /// is 62 and the panel is 100 high, the offset is 12.
        /// </summary>
        public void centerMarkerVirtical()
        {
            if (scene == null) return;
            if (PanelInner == null) return;

            PanelInner.AutoScrollPosition = new Point(0, (int)(this.graph_Y(0) - PanelInner.Height / 2));
        }

        private void key_down(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Setting the scene reselects the target bone and layer right away.
        /// </summary>
        public MikuMikuPlugin.Scene Scene
        {
            get { return scene; }
            set
            {
                scene = value;
                updateTarget();
            }
        }

        /// <summary>
        /// These properties read the editor control's config on each access. render_flags is
        /// indexed by curve type 0–5, edit_flags by IDX_EDIT_*, and euler_rot_order selects the
        /// Quaternion2Euler branch.
        /// </summary>
        public bool[] render_flags
        {
            get { return config.render_flags; }
        }

        public bool[] edit_flags
        {
            get { return config.edit_flags; }
        }

        public int euler_rot_order
        {
            get { return config.euler_rot_order; }
        }

        public GraphEditor.Config config
        {
            get
            {
                return MainControl.config;
            }
        }

        /// <summary>
        /// Beyond disposing components, drops the scene, layer and bone references, but only when
        /// disposing and components exist.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                scene = null;
                target_layer = null;
                target_bone = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid is drawn first because renderGrid also resizes the control and recomputes the
        /// value range that the graph drawing uses.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Trace.WriteLine("GraphPane: OnPaint");

            base.OnPaint(e);

            Graphics g = e.Graphics;

            renderGrid(g);
            renderGraph(g); // main rendering
        }

        /// <summary>
        /// Sets the control width to fit max_frame and its height to fit the value range, then
        /// draws the frame lines, the ±π rotation lines and the zero line.
        /// </summary>
        private void renderGrid(Graphics g)
        {
            if (scene == null) return;

            MotionLayer layer = target_layer;
            max_frame = scene.MarkerPosition;
            if (layer != null && layer.Frames.Count > 0)
            {
                // The last entry in Frames is taken as the highest frame number.
                long last_frame = layer.Frames[layer.Frames.Count - 1].FrameNumber;
                Trace.WriteLine("Max frame number: " + last_frame);
                if (last_frame > max_frame)
                {
                    max_frame = last_frame;
                }
            }
            autoSetHeight();

            // With max_frame 9 and frame_width 12 this is 10 * 12 - 1 = 119 pixels.
            int width = (int)((max_frame + 1) * frame_width) - 1;
            this.Width = width;
            g.FillRectangle(Brushes.LightGray, 0, 0, width, Height);

            bool dash;
            bool strongdash;
            for (int i = 0; i * frame_width < width; i++)
            {
                // The marker line wins; otherwise every 10th frame after 0 is White, the other
                // multiples of 5 (including 0) are WhiteSmoke, and the rest are Gainsboro.
                dash = (i > 0 && (i % 10) == 0);
                strongdash = (i % 5) == 0;
                g.DrawLine(scene != null && i == scene.MarkerPosition ? Pens.YellowGreen : (dash ? Pens.White : (strongdash ? Pens.WhiteSmoke : Pens.Gainsboro)),
                           i * frame_width, 0, i * frame_width, Height);
            }

            // draw rot grid
            g.DrawLine(Pens.Gray, 0, graph_R((float)Math.PI), width, graph_R((float)Math.PI));
            // Euler angles from Quaternion2Euler lie within ±π, so these two lines bound the
            // rotation curves.
            g.DrawLine(Pens.Gray, 0, graph_R(-(float)Math.PI), width, graph_R(-(float)Math.PI));

            // draw Y-0 line
            g.DrawLine(Pens.WhiteSmoke, 0, graph_Y(0), width, graph_Y(0));
        }

        /// <summary>
        /// Point under the cursor found in the last paint; renderGraph clears it, and later matches
        /// in drawing order overwrite earlier ones.
        /// </summary>
        private GraphPort.GraphPoint key_pointed;

        /// <summary>
        /// A pickable point: pixel centre X and Y, a curve or handle type from the IDX_ constants,
        /// the key it belongs to, and for handles the key that starts the segment.
        /// </summary>
        public class GraphPoint
        {
            public float X { get; set; }

            public float Y { get; set; }

            public int Type { get; set; }

            public CMotionFrameData Frame { get; set; }

            public CMotionFrameData PrevFrame { get; set; }

            public bool isRot()
            {

                if (this.Type == GraphPort.IDX_ROT_R || this.Type == GraphPort.IDX_ROT_P || this.Type == GraphPort.IDX_ROT_Y)
                {
                    return true;
                }

                return false;
            }

            public GraphPoint() { }
        }

        /// <summary>
        /// Walks the keys in order with the previous key at hand, so each key can draw the segment
        /// that ends at it. Then it rings the drag target, or else the hovered point.
        /// </summary>
        private void renderGraph(Graphics g)
        {
            if (target_layer == null) return;

            key_pointed = null;
            CMotionFrameData prev = null;
            foreach (CMotionFrameData fd in target_layer.Frames)
            {
                Trace.WriteLine("Frame: " + fd.FrameNumber + " X = " + fd.Position.X + " Y = " + fd.Position.Y + " Z = " + fd.Position.Z);
                Trace.WriteLine("Frame: " + fd.FrameNumber + " RX = " + fd.Quaternion.X + " RY = " + fd.Quaternion.Y + " RZ = " + fd.Quaternion.Z + " RAngle = " + fd.Quaternion.Angle);

                try
                {
                    this.plotKeyFrame(g, fd, prev);
                }
                catch (OutOfViewPort)
                {
                    // Keys lie in frame order, so once one is past the right edge, none after it
                    // is visible.
                    break;
                }
                prev = fd;
            }

            // draw key move target circle 
            int circle_size = 8;
            GraphPoint circle_p = null;
            if (key_move_target != null)
            {
                circle_p = key_move_target;
            }
            else if (key_pointed != null)
            {
                circle_p = key_pointed;
            }
            if (circle_p != null)
            {
                g.DrawEllipse(Graph_Selected_Pen,
                              circle_p.X - circle_size,
                              circle_p.Y - circle_size,
                              circle_size * 2,
                              circle_size * 2);
            }

        }

        /// <summary>
        /// Maps a value to a pixel row: graph_max lands at graph_padding and graph_min at
        /// graph_padding + graph_height. With min -3.2, max 3.2 and scale 10, value 0 lands at 64 +
        /// 30 - 32 = 62.
        /// </summary>
        private float graph_Y(float v)
        {
            return graph_height + graph_padding - (v - graph_min) * graph_scale;
        }

        /// <summary>
        /// Rotation values are scaled by rot_scale and then placed on the same axis as positions.
        /// </summary>
        private float graph_R(float v)
        {
            return this.graph_Y(v * rot_scale);
        }

        /// <summary>
        /// Inverse of graph_Y: with the numbers above, y 62 gives (94 - 62) / 10 - 3.2 = 0.
        /// </summary>
        private float pos_val_from_graph_Y(float y)
        {
            return (graph_padding + graph_height - y) / graph_scale + graph_min;
        }

        /// <summary>
        /// Inverse of graph_R; it equals pos_val_from_graph_Y(y) / rot_scale.
        /// </summary>
        private float rot_val_from_graph_Y(float y)
        {
            return ((graph_padding + graph_height + graph_min * graph_scale - y) / graph_scale / rot_scale);
        }

        /// <summary>
        /// Turns a cursor position into a handle point on a 0–128 grid spanning the segment. With
        /// keys at frames 0 and 10 and frame_width 12, the segment is 120 pixels wide, so x 60
        /// gives 64.
        /// </summary>
        private InterpolatePoint ip_val(Point pos, int axis, CMotionFrameData to, CMotionFrameData from)
        {
            float all_frame = (to.FrameNumber - from.FrameNumber) * frame_width;
            // Measured in pixels and signed; for a rising value it is negative because screen Y
            // grows downward, which keeps y positive toward the end key.
            float all_height = this.graph_Y(to.Position[axis]) - this.graph_Y(from.Position[axis]);

            float x = (pos.X - from.FrameNumber * frame_width) / all_frame * 128;
            float y = (pos.Y - this.graph_Y(from.Position[axis])) / all_height * 128;
            if (x < 0) x = 0;
            if (x > 128) x = 128;
            // A flat segment has no height to measure Y by, so the handle stays on the diagonal.
            if (all_height == 0) y = x;
            if (ip_val_limit && y < 0) y = 0;
            if (ip_val_limit && y >= 128) y = 128;

            return new InterpolatePoint((int)x, (int)y);
        }

        /// <summary>
        /// Skips keys left of the visible area, then plots the position markers and curves and the
        /// rotation markers and curves for one key, registering hover and drag hits.
        /// </summary>
        private void plotKeyFrame(Graphics g, CMotionFrameData fd, CMotionFrameData prev)
        {
            // The OutOfViewPort thrown here falls into this method's own catch and only ends this
            // call; the one that reaches renderGraph comes from drawInterpolateLine_Rot.
            try
            {
                int visible_x = -PanelOuter.AutoScrollPosition.X;
                if (fd.FrameNumber * frame_width < visible_x) return;
                if (prev != null && prev.FrameNumber * frame_width > visible_x + PanelOuter.Width)
                {
                    throw new OutOfViewPort();
                }
            }
            catch (Exception)
            {
                return;
            }

            int psize = 8;
            // The key's x in control coordinates; the control is as wide as all frames, so
            // scrolling is done by the panels.
            float px = fd.FrameNumber * frame_width;

            // show position
            if ((target_bone.BoneFlags & BoneType.MOVEABLE) == BoneType.MOVEABLE)
            {
                if (render_flags[IDX_POS_X] || render_flags[IDX_POS_Y] || render_flags[IDX_POS_Z])
                {
                    // At the marker frame the live pose is shown instead of the stored key.
                    Vector3 focused_pos = scene.MarkerPosition == fd.FrameNumber ? target_layer.CurrentLocalMotion.Move : fd.Position;
                    foreach (int i in GraphPort.XYZ)
                    {
                        if (render_flags[i])
                        {
                            float py = graph_Y(focused_pos[i]);
                            // Position keys are filled squares of psize pixels; rotation keys are
                            // circles.
                            g.FillRectangle(GraphPort.Graph_Brushes[i],
                                            px - (psize / 2), py - (psize / 2),
                                            psize, psize);
                            if (edit_flags[IDX_EDIT_POS])
                            {
                                // check pointed
                                if (cur_mouse_pos.X - frame_width / 2 < px &&
                                    px < cur_mouse_pos.X + frame_width / 2 &&
                                    cur_mouse_pos.Y - psize < py &&
                                    py < cur_mouse_pos.Y + psize)
                                {
                                    this.key_pointed = new GraphPoint() { Type = i, Frame = fd, X = px, Y = py };
                                }

                                // check target
                                if (key_move_target != null)
                                {
                                    // Refreshes the drag target with this paint's coordinates and
                                    // Frame object, matched by type and frame number.
                                    if (key_move_target.Type == i &&
                                        key_move_target.Frame.FrameNumber == fd.FrameNumber)
                                    {
                                        this.key_move_target = new GraphPoint() { Type = i, Frame = fd, X = px, Y = py };
                                    }
                                }
                            }
                        }
                    }
                    // Called once per key and not per axis; the method checks each axis flag
                    // itself.
                    drawInterpolateLine_Pos(g, prev, fd);
                }
            }

            // show rot
            if ((target_bone.BoneFlags & BoneType.ROTATABLE) == BoneType.ROTATABLE)
            {
                if (render_flags[IDX_ROT_P] || render_flags[IDX_ROT_R] || render_flags[IDX_ROT_Y])
                {
                    plotRot(g, fd, prev);
                }
            }

        }

        /// <summary>
        /// Shows the key's rotation as three Euler angles in the bone's local frame, using the
        /// configured decomposition, then draws the curve from the previous key.
        /// </summary>
        private void plotRot(Graphics g, CMotionFrameData fd, CMotionFrameData prev)
        {
            int psize = 8;
            float px = fd.FrameNumber * frame_width;
            Quaternion focused_rot = scene.MarkerPosition == fd.FrameNumber ? target_layer.CurrentLocalMotion.Rotation : fd.Quaternion;
            focused_rot = Rot_World2Local(focused_rot);

            int axis = euler_rot_order;
            Vector3 rpy = Quaternion2Euler(focused_rot, axis);
            Trace.WriteLine("Euler Rot: " + rpy);

            foreach (int i in RPY)
            {
                // Turns curve type 3–5 into Euler component 0–2.
                int ri = i - IDX_ROT_R;
                if (render_flags[i])
                {
                    float py = graph_R(rpy[ri]);
                    g.FillEllipse(GraphPort.Graph_Brushes[i],
                                  px - (psize / 2), py - (psize / 2),
                                  psize, psize);
                    if (edit_flags[IDX_EDIT_ROT])
                    {
                        // check pointed
                        if (cur_mouse_pos.X - frame_width / 2 < px &&
                            px < cur_mouse_pos.X + frame_width / 2 &&
                            cur_mouse_pos.Y - psize < py && py < cur_mouse_pos.Y + psize)
                        {
                            this.key_pointed = new GraphPoint() { Type = i, Frame = fd, X = px, Y = py };
                        }

                        // check target
                        if (key_move_target != null)
                        {
                            if (key_move_target.Type == i &&
                                key_move_target.Frame.FrameNumber == fd.FrameNumber)
                            {
                                this.key_move_target = new GraphPoint() { Type = i, Frame = fd, X = px, Y = py };
                            }
                        }
                    }
                }
            }

            // and, render interpolation line
            drawInterpolateLine_Rot(g, prev, fd, axis);
        }

        /// <summary>
        /// Rotates cur_rot's axis by the pose of each ancestor bone at the given frame, keeping its
        /// angle, and recurses until a parent index below 0 or a null bone is reached.
        /// </summary>
        private Quaternion CancelCascadedParentsRot(float frameNumber, Quaternion cur_rot, int parent_bone_id)
        {
            if (parent_bone_id < 0) return cur_rot;
            MikuMikuPlugin.Bone parent = scene.ActiveModel.Bones[parent_bone_id];
            if (parent == null)
                return cur_rot;

            foreach (MotionLayer layer in parent.Layers)
            {
                CMotionFrameData left = null;
                CMotionFrameData right = null;
                if (layer.Frames.Count == 0) continue;
                // Finds the last key at or before the frame (left) and the first key after it
                // (right); if no later key exists, right equals left.
                foreach (CMotionFrameData item in layer.Frames)
                {
                    if (item.FrameNumber <= frameNumber)
                    {
                        left = right = item;
                    }
                    else if (item.FrameNumber > frameNumber)
                    {
                        right = item;
                        break;
                    }
                }

                // Layers with no key at or before the frame are skipped.
                if (left != null)
                {
                    if (cur_rot.Axis.Equals(Vector3.Zero))
                        continue;
                    // With an exact key, or past the last key, the left key's rotation is used as
                    // it is.
                    if (left.FrameNumber == right.FrameNumber ||
                        left.FrameNumber == frameNumber)
                    {
                        if (left.Quaternion.Axis.Equals(Vector3.Zero))
                            continue;
                        Vector4 rotated = Vector3.Transform(cur_rot.Axis, left.Quaternion);
                        cur_rot = Quaternion.Normalize(Quaternion.RotationAxis(new Vector3(rotated.X, rotated.Y, rotated.Z), cur_rot.Angle));
                    }
                    else
                    {
                        // The layer is skipped only when both neighbouring keys have a zero axis.
                        if (left.Quaternion.Axis.Equals(Vector3.Zero))
                            if (right.Quaternion.Axis.Equals(Vector3.Zero))
                                continue;
                        double cur_length = frameNumber - left.FrameNumber;
                        double all_length = right.FrameNumber - left.FrameNumber;
                        double t = cur_length / all_length;
                        double s = 0;
                        double x = 0;
                        // Searches the curve parameter s in steps of 0.01 until the Bezier x,
                        // built from handles RA and RB on 0–128, reaches the time fraction t.
                        while (x < t && s < 1)
                        {
                            s += 0.01f;
                            x = (s * s * s + 3 * s * s * (1 - s) * right.InterpolRB.X / 128.0f + 3 * s * (1 - s) * (1 - s) * right.InterpolRA.X / 128.0f);
                        }

                        // The Bezier y at that s is the eased fraction used for the slerp. With RA
                        // and RB on the diagonal, y equals x, so p is t rounded up to the next
                        // step.
                        float p = (float)(s * s * s + 3 * s * s * (1 - s) * right.InterpolRB.Y / 128.0f + 3 * s * (1 - s) * (1 - s) * right.InterpolRA.Y / 128.0f);
                        Vector4 rotated = Vector3.Transform(cur_rot.Axis, Quaternion.Slerp(left.Quaternion, right.Quaternion, p));
                        cur_rot = Quaternion.Normalize(Quaternion.RotationAxis(new Vector3(rotated.X, rotated.Y, rotated.Z), cur_rot.Angle));
                    }
                }
            }

            // recursive
            cur_rot = CancelCascadedParentsRot(frameNumber, cur_rot, parent.ParentBoneID);

            return cur_rot;
        }

        /// <summary>
        /// Draws each enabled axis's position Bezier from one key to the next, using handles stored
        /// on the destination key, and registers handle hovers and drag targets.
        /// </summary>
        private void drawInterpolateLine_Pos(Graphics g, CMotionFrameData from, CMotionFrameData to)
        {
            if (from == null) return;
            if (!((target_bone != null) && ((target_bone.BoneFlags & BoneType.MOVEABLE) == BoneType.MOVEABLE)))
                return;
            if (!(render_flags[IDX_POS_X] || render_flags[IDX_POS_Y] || render_flags[IDX_POS_Z]))
                return;

            InterpolatePoint[] ips = new InterpolatePoint[] {
                to.InterpolXA, to.InterpolXB,
                to.InterpolYA, to.InterpolYB,
                to.InterpolZA, to.InterpolZB
            };

            float allwidth = (to.FrameNumber - from.FrameNumber) * frame_width;
            float fx = from.FrameNumber * frame_width;
            float tx = to.FrameNumber * frame_width;
            foreach (int i in GraphPort.XYZ)
            {
                if (render_flags[i])
                {
                    Vector3 from_p = scene.MarkerPosition == from.FrameNumber ? target_layer.CurrentLocalMotion.Move : from.Position;
                    Vector3 to_p = scene.MarkerPosition == to.FrameNumber ? target_layer.CurrentLocalMotion.Move : to.Position;
                    float allheight = graph_Y(to_p[i]) - graph_Y(from_p[i]);
                    float fy = graph_Y(from_p[i]);
                    // Handles are fractions of the segment box on a 0–128 scale. From (0, 100) to
                    // (120, 40), handle XA (20, 20) lands at (18.75, 90.625).
                    float tfx = fx + (ips[i * 2].X / 128f) * allwidth;
                    float tfy = fy + (ips[i * 2].Y / 128f) * allheight;
                    float ttx = fx + (ips[i * 2 + 1].X / 128f) * allwidth;
                    float tty = fy + (ips[i * 2 + 1].Y / 128f) * allheight;
                    float ty = graph_Y(to_p[i]);

                    // line
                    g.DrawLine(Ip_Pen, fx, fy, tfx, tfy);
                    g.DrawLine(Ip_Pen, ttx, tty, tx, ty);

                    // mark
                    g.DrawRectangle(Ip_Pen, tfx - ip_mark_size / 2, tfy - ip_mark_size / 2, ip_mark_size, ip_mark_size);
                    g.DrawRectangle(Ip_Pen, ttx - ip_mark_size / 2, tty - ip_mark_size / 2, ip_mark_size, ip_mark_size);

                    // line bezier
                    g.DrawBezier(GraphPort.Graph_Pens[i], fx, fy, tfx, tfy, ttx, tty, tx, ty);

                    // Handle hit boxes are frame_width pixels square around the handle. The A
                    // handle is checked first, so it wins when the two overlap.
                    if (edit_flags[IDX_EDIT_POS_IP])
                    {
                        // check pointed
                        if (cur_mouse_pos.X - frame_width / 2 < tfx &&
                             tfx < cur_mouse_pos.X + frame_width / 2 &&
                             cur_mouse_pos.Y - frame_width / 2 < tfy &&
                             tfy < cur_mouse_pos.Y + frame_width / 2)
                        {
                            // Type IDX_POS_IXA + i*2 selects the matching handle case in
                            // mouse_move, and PrevFrame gives ip_val the start of the segment.
                            this.key_pointed = new GraphPoint() { Type = IDX_POS_IXA + i * 2, Frame = to, PrevFrame = from, X = tfx, Y = tfy };
                        }
                        else if (cur_mouse_pos.X - frame_width / 2 < ttx &&
                                 ttx < cur_mouse_pos.X + frame_width / 2 &&
                                 cur_mouse_pos.Y - frame_width / 2 < tty &&
                                 tty < cur_mouse_pos.Y + frame_width / 2)
                        {
                            this.key_pointed = new GraphPoint() { Type = IDX_POS_IXA + i * 2 + 1, Frame = to, PrevFrame = from, X = ttx, Y = tty };
                        }

                        // check target
                        if (key_move_target != null &&
                            key_move_target.Frame.FrameNumber == to.FrameNumber)
                        {
                            if (key_move_target.Type == IDX_POS_IXA + i * 2)
                                this.key_move_target = new GraphPoint() { Type = IDX_POS_IXA + i * 2, Frame = to, PrevFrame = from, X = tfx, Y = tfy };
                            else if (key_move_target.Type == IDX_POS_IXA + i * 2 + 1)
                                this.key_move_target = new GraphPoint() { Type = IDX_POS_IXA + i * 2 + 1, Frame = to, PrevFrame = from, X = ttx, Y = tty };
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Samples the rotation between two keys one pixel column at a time: eased fraction, slerp,
        /// Euler angles, then a 1×2 pixel dot for each enabled axis.
        /// </summary>
        private void drawInterpolateLine_Rot(Graphics g, CMotionFrameData from, CMotionFrameData to, int rot_type)
        {
            if (from == null) return;
            if (!((target_bone != null) && ((target_bone.BoneFlags & BoneType.ROTATABLE) == BoneType.ROTATABLE)))
                return;

            if (!(render_flags[IDX_ROT_Y] || render_flags[IDX_ROT_R] || render_flags[IDX_ROT_P]))
                return;

            // Columns are clipped to the outer panel's visible range.
            int min_visible_x = -PanelOuter.AutoScrollPosition.X;
            int max_visible_x = min_visible_x + PanelOuter.Width;

            Quaternion from_q = scene.MarkerPosition == from.FrameNumber ? target_layer.CurrentLocalMotion.Rotation : from.Quaternion;
            Quaternion to_q = scene.MarkerPosition == to.FrameNumber ? target_layer.CurrentLocalMotion.Rotation : to.Quaternion;

            from_q = Rot_World2Local(from_q);
            to_q = Rot_World2Local(to_q);

            float fx = from.FrameNumber * frame_width;
            float allwidth = (to.FrameNumber - from.FrameNumber) * frame_width;

            double s = 0;
            double x = 0;
            double t = 0;

            for (float i = 0; i < allwidth; i++)
            {
                if (fx + i < min_visible_x) continue;
                // This exception passes through plotRot and plotKeyFrame to renderGraph, which
                // stops walking the keys.
                if (fx + i > max_visible_x)
                    throw new OutOfViewPort();

                // s and x carry over between columns and i only grows, so the 0.01 search resumes
                // where the previous column left off; x is scaled to pixels here.
                while (x < i &&
                    s < 1)
                {
                    s += 0.01f;
                    x = (s * s * s + 3 * s * s * (1 - s) * to.InterpolRB.X / 128.0f + 3 * s * (1 - s) * (1 - s) * to.InterpolRA.X / 128.0f) * allwidth;
                }
                t = (s * s * s + 3 * s * s * (1 - s) * to.InterpolRB.Y / 128.0f + 3 * s * (1 - s) * (1 - s) * to.InterpolRA.Y / 128.0f);
                // Slerp between the two local-frame rotations at the eased fraction t.
                Quaternion result = Quaternion.Slerp(from_q, to_q, (float)t);
                Vector3 euler = GraphPort.Quaternion2Euler(result, rot_type);

                foreach (int j in GraphPort.RPY)
                {
                    if (render_flags[j])
                    {
                        g.FillRectangle(GraphPort.Graph_Brushes[j], fx + i, graph_R(euler[j - IDX_ROT_R]), 1, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the first local axis that differs from its world axis in its own component and
        /// returns the rotation that turns the world axis toward it, about their cross product by
        /// the angle from their dot product. If all three match, it returns identity.
        /// </summary>
        public Quaternion Rot4LocalGeo(MikuMikuPlugin.Bone bone)
        {
            Vector3 target;
            Vector3 source;
            if (bone.LocalAxisX.X != 1.0f)
            {
                target = new Vector3(1f, 0f, 0f);
                source = bone.LocalAxisX;
            }
            else if (bone.LocalAxisY.Y != 1.0f)
            {
                target = new Vector3(0, 1f, 0f);
                source = bone.LocalAxisY;
            }
            else if (bone.LocalAxisZ.Z != 1.0f)
            {
                target = new Vector3(0, 0, 1f);
                source = bone.LocalAxisZ;
            }
            else
            {
                return Quaternion.Identity;
            }
            return Quaternion.Normalize(Quaternion.RotationAxis(Vector3.Cross(target, source),
                                                (float)Math.Acos(Vector3.Dot(target, source))));
        }

        /// <summary>
        /// Re-expresses a rotation in the bone's local frame by turning its axis with the conjugate
        /// of target_local_rot while keeping its angle.
        /// </summary>
        public Quaternion Rot_World2Local(Quaternion rot)
        {
            Vector4 rotated = DxMath.Vector3.Transform(rot.Axis, this.target_local_rot_rev);
            return Quaternion.Normalize(Quaternion.RotationAxis(new Vector3(rotated.X, rotated.Y, rotated.Z), rot.Angle));
        }

        /// <summary>
        /// Picks the bone and layer to edit: the last selected layer of the last bone in the active
        /// model that has one. It then caches that bone's local rotation and its conjugate.
        /// </summary>
        private void updateTarget()
        {
            MotionLayer target = null;
            // This local shadows the field target_bone; the field is set only at the end.
            Bone target_bone = null;
            if (scene == null || scene.ActiveModel == null)
            {
                this.target_bone = null;
                this.target_layer = null;
                return;
            }

            if (scene.ActiveModel != null)
            {
                foreach (Bone bone in scene.ActiveModel.Bones)
                {
                    foreach (MotionLayer item in bone.SelectedLayers)
                    {
                        target_bone = bone;
                        target = item;
                    }
                }
            }

            if (target != null)
            {
                target_layer = target;
                this.target_bone = target_bone;
                target_local_rot = this.Rot4LocalGeo(target_bone);
                // The conjugate of a unit quaternion is its inverse, so this undoes
                // target_local_rot.
                target_local_rot_rev = Quaternion.Conjugate(target_local_rot);
            }
            else
            {
                this.target_bone = null;
                target_layer = null;
            }
        }

        /// <summary>
        /// Widens the value range to cover every key's position and, when the marker lies on a key,
        /// the live position too, then derives graph_height from it. With positions from -5 to 12
        /// and scale 10, the height is 170 pixels.
        /// </summary>
        private void autoSetGraphRange()
        {
            MotionLayer target = target_layer;
            if (target == null) return;

            // "max" starts at 3.2·rot_scale and is raised to the largest value, "min" starts at
            // -3.2·rot_scale and is lowered to the smallest. The range therefore always covers at
            // least the ±3.2 band that the rotation curves (±π) need.
            float max = 3.2f * rot_scale;
            float min = -3.2f * rot_scale;
            bool active = false;
            foreach (CMotionFrameData item in target.Frames)
            {
                // The live pose is included only when a key exists at the marker frame, matching
                // where drawing shows it.
                if (item.FrameNumber == scene.MarkerPosition)
                    active = true;
                foreach (int i in GraphPort.XYZ)
                {
                    if (max < item.Position[i])
                        max = item.Position[i];
                    if (min > item.Position[i])
                        min = item.Position[i];
                }
            }

            if (active)
            {
                foreach (int i in GraphPort.XYZ)
                {
                    float v = target_layer.CurrentLocalMotion.Move[i];
                    if (max < v)
                        max = v;
                    if (min > v)
                        min = v;
                }
            }

            graph_height = (max - min) * graph_scale;
            graph_min = min;
            graph_max = max;
        }

        /// <summary>
        /// The control height is the value range in pixels plus padding above and below; it is
        /// reset on every paint.
        /// </summary>
        private void autoSetHeight()
        {
            this.autoSetGraphRange();
            this.Height = (int)this.graph_height + this.graph_padding * 2;
        }

        /// <summary>
        /// Returns 0, 1 or 2 for whichever of the X, Y, Z quaternion components differs least
        /// between the two rotations; ties go to the lower index.
        /// </summary>
        private int getMinDeltaAxis(Quaternion from, Quaternion to)
        {
            float e1 = Math.Abs(from.X - to.X);
            float e2 = Math.Abs(from.Y - to.Y);
            float e3 = Math.Abs(from.Z - to.Z);

            if (e1 <= e2 && e1 <= e3)
                return 0;

            if (e2 <= e1 && e2 <= e3)
                return 1;

            if (e3 <= e1 && e3 <= e2)
                return 2;

            return 0;
        }

        /// <summary>
        /// Decomposes a rotation into three angles with the order chosen by min_axis (0, 1,
        /// anything else), then negates all three. The asin angle stays within ±π/2 and the atan2
        /// angles within ±π.
        /// </summary>
        private static Vector3 Quaternion2Euler(Quaternion q, int min_axis)
        {
            Matrix m = Quaternion2RotMatrix(q);

            double x, y, z;
            if (min_axis == 0)
            {
                x = -Math.Asin(m.M32);
                y = Math.Atan2(m.M31, m.M33);
                z = Math.Atan2(m.M12, m.M22);
            }
            else if (min_axis == 1)
            {
                x = Math.Atan2(-(m.M32), m.M33);
                y = -Math.Asin(m.M13);
                z = Math.Atan2(m.M12, m.M11);
            }
            else
            { // 2
                x = Math.Atan2(-(m.M32), m.M22);
                y = Math.Atan2(-(m.M13), m.M11);
                z = Math.Asin(m.M12);
            }

            return new Vector3((float)-x, (float)-y, (float)-z);
        }

        /// <summary>
        /// Rotation matrix from the quaternion components. The diagonal uses 1 - 2(b² + c²) forms,
        /// which hold for a unit quaternion.
        /// </summary>
        private static Matrix Quaternion2RotMatrix(Quaternion q)
        {
            return new Matrix()
            {
                M11 = (float)(1 - (2 * Math.Pow(q.Y, 2)) - (2 * Math.Pow(q.Z, 2))),
                M12 = ((2 * q.X * q.Y) - (2 * q.W * q.Z)),
                M13 = ((2 * q.X * q.Z) + (2 * q.W * q.Y)),
                M14 = 0.0f,
                M21 = ((2 * q.X * q.Y) + (2 * q.W * q.Z)),
                M22 = (float)(1 - (2 * Math.Pow(q.X, 2)) - (2 * Math.Pow(q.Z, 2))),
                M23 = ((2 * q.Y * q.Z) - (2 * q.W * q.X)),
                M24 = 0.0f,
                M31 = ((2 * q.X * q.Z) - (2 * q.W * q.Y)),
                M32 = ((2 * q.Y * q.Z) + (2 * q.W * q.X)),
                M33 = (float)(1 - (2 * Math.Pow(q.X, 2)) - (2 * Math.Pow(q.Y, 2))),
                M34 = 0.0f,
                M41 = 0.0f,
                M42 = 0.0f,
                M43 = 0.0f,
                M44 = 1.0f
            };
        }

        /// <summary>
        /// Enables double buffering so each paint is composed off screen, and routes mouse and
        /// PreviewKeyDown events to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // GraphPort
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CausesValidation = false;
            this.DoubleBuffered = true;
            this.Name = "GraphPort";
            this.Size = new System.Drawing.Size(100, 100);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mouse_down);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mouse_move);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mouse_up);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.key_down);
            this.ResumeLayout(false);

        }
    }

}
