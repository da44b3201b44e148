/*
 * xUnit tests drive GraphEditor the way a host would. xUnit builds a new class instance for each
 * test, so every test starts with its own plug-in, scene and form. Open builds a scene of one
 * selected bone, docks the panel in a shown form and paints once, so later pixel coordinates
 * follow the layout it describes. Mouse input reaches the controls through their protected On*
 * handlers, called by reflection, and keys go to the port's key_down handler. Results are read
 * back from the layer's key frames, the plug-in's config, the scene marker and painted bitmaps.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DxMath;
using MikuMikuPlugin;
using MMM_GraphEditor;
using Xunit;
using Bone = MikuMikuMoving.Plugin.Bone;
using MotionLayer = MikuMikuMoving.Plugin.MotionLayer;

public class GraphEditorTests
{
    GraphEditor plugin = new GraphEditor();
    Scene scene = new Scene() { ActiveModel = new Model() };
    /// <summary>
    /// Set by Open so tests can read the keys that edits produce.
    /// </summary>
    MotionLayer layer;
    Form form = new Form();

    // One selected bone that moves and rotates, with keys at frame 0 (origin) and frame 10
    // (X 2, Y -2, Z -1). Drawn at 10 px a unit with graph_min -3.2 and graph_height 64, so
    // value v sits at row 94 - (v + 3.2) * 10: X = 2 at 42, Y at 82, Z at 72 and rotation 0 at 62.
    GraphEditorControl Open()
    {
        Bone bone = new Bone() { BoneFlags = BoneType.MOVEABLE | BoneType.ROTATABLE };
        // The layer is tied to the scene, so its CurrentLocalMotion follows scene.MarkerPosition.
        layer = new MotionLayer(scene);
        layer.Frames.AddKeyFrame(new MotionFrameData(0, new DxMath.Vector3(0, 0, 0), Quaternion.Identity));
        layer.Frames.AddKeyFrame(new MotionFrameData(10, new DxMath.Vector3(2, -2, -1), Quaternion.Identity));
        bone.Layers.Add(layer);
        // Selects the layer the same way the example host's bone list selects a bone.
        bone.SelectedLayers.Add(layer);
        scene.ActiveModel.Bones.Add(bone);
        // Here Initialize runs before Scene is assigned, the opposite order to the example host.
        plugin.Initialize();
        plugin.Scene = scene;
        GraphEditorControl control = (GraphEditorControl)plugin.CreateControl();
        control.Size = new Size(600, 400);
        form.Controls.Add(control);
        form.Show();
        plugin.Update(0, 0);
        Paint(control.graphPort1); // sizes the graph to the motion
        return control;
    }

    static Bitmap Paint(Control port)
    {
        // DrawToBitmap runs the control's own painting into a bitmap of the control's size.
        Bitmap bitmap = new Bitmap(port.Width, port.Height);
        port.DrawToBitmap(bitmap, new Rectangle(0, 0, port.Width, port.Height));
        return bitmap;
    }

    static void Mouse(Control control, string handler, MouseButtons button, int x, int y, int delta = 0)
    {
        // The handlers are protected, so reflection finds them on Control. Invoke still dispatches
        // to the control's override, and the click count is always 1.
        typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(control, new object[] { new MouseEventArgs(button, 1, x, y, delta) });
    }

    // Hovers (x, y), paints so the key under the cursor is found, then left-drags to (to_x, to_y).
    static void Drag(GraphPort port, int x, int y, int to_x, int to_y)
    {
        Mouse(port, "OnMouseMove", MouseButtons.None, x, y);
        Paint(port);
        Mouse(port, "OnMouseDown", MouseButtons.Left, x, y);
        Mouse(port, "OnMouseMove", MouseButtons.Left, to_x, to_y);
        Mouse(port, "OnMouseUp", MouseButtons.Left, to_x, to_y);
    }

    [Fact]
    public void Identity_and_button_icons()
    {
        Assert.Equal(new Guid("70aa3704-075e-11e3-aa77-a7f2b782a7bd"), plugin.GUID);
        Assert.Equal("Graph" + Environment.NewLine + "Editor", plugin.Text);
        Assert.Equal(plugin.Text, plugin.EnglishText);
        Assert.Equal(new Size(36, 36), plugin.Image.Size);
        Assert.Equal(new Size(24, 24), plugin.SmallImage.Size);
    }

    [Fact]
    public void Project_save_and_open_restore_the_config_and_rewind()
    {
        // A separate plug-in saves a config that differs from the defaults: RotP curves hidden and
        // rotation editing on.
        GraphEditor saver = new GraphEditor();
        saver.Initialize();
        saver.config.euler_rot_order = 2;
        saver.config.track_yzero = true;
        saver.config.track_marker = false;
        saver.config.render_flags[4] = false;
        saver.config.edit_flags[2] = true;
        Stream saved = saver.OnSaveProject();
        // Rewinds because the saved stream may be left at its end.
        saved.Seek(0, SeekOrigin.Begin);

        GraphEditorControl control = Open();
        GraphEditor.Config config = plugin.config;
        plugin.OnLoadProject(saved);
        // Loading writes into the existing config object rather than replacing it, so references
        // such as the panel's stay valid.
        Assert.Same(config, plugin.config);
        Assert.Equal(2, config.euler_rot_order);
        Assert.True(config.track_yzero);
        Assert.False(config.track_marker);
        Assert.Equal(new[] { true, true, true, true, false, true }, config.render_flags);
        Assert.Equal(new[] { true, true, true }, config.edit_flags);
        // The panel shows the loaded values, since RotP is render flag 4.
        Assert.False(((CheckBox)control.Controls.Find("checkBoxRotP", true)[0]).Checked);
        Assert.Equal(0, saved.Position);

        // Three bytes with the position at the end: loading leaves the config at its earlier value
        // and rewinds the stream to 0.
        MemoryStream unreadable = new MemoryStream(new byte[] { 1, 2, 3 });
        unreadable.Position = 3;
        plugin.OnLoadProject(unreadable);
        Assert.Equal(2, config.euler_rot_order);
        Assert.Equal(0, unreadable.Position);
    }

    [Fact]
    public void Panel_shows_the_config_and_writes_changes_back()
    {
        plugin.Initialize();
        plugin.config.render_flags[2] = false;
        plugin.config.euler_rot_order = 1;
        // The panel is created after the config changes, so it must pick them up when it opens.
        GraphEditorControl control = (GraphEditorControl)plugin.CreateControl();
        CheckBox z = (CheckBox)control.Controls.Find("checkBoxPosZ", true)[0];
        ComboBox order = (ComboBox)control.Controls.Find("comboBoxEulerRotOrder", true)[0];
        Assert.False(z.Checked);
        Assert.Equal(1, order.SelectedIndex);

        // Each change raises the control's change event, which writes every setting back into
        // plugin.config.
        z.Checked = true;
        order.SelectedIndex = 2;
        Assert.True(plugin.config.render_flags[2]);
        Assert.Equal(2, plugin.config.euler_rot_order);
    }

    [Fact]
    public void Paint_draws_key_squares_on_their_rows_and_leaves_out_hidden_curves()
    {
        // The key at frame 10 is drawn at x 120, and X = 2 sits at row 42.
        GraphEditorControl control = Open();
        // The key's 8 px square spans 116..124 by 38..46; its curve and handle line end at the
        // centre, so a corner of the square is read.
        Assert.Equal(Color.Red.ToArgb(), Paint(control.graphPort1).GetPixel(122, 39).ToArgb());
        // The first paint in Open gave the port this width for frames 0 to 10.
        Assert.Equal(131, control.graphPort1.Width);

        // Hiding the X curve also leaves out its key squares, so the sampled pixel is no longer
        // red.
        plugin.config.render_flags[GraphPort.IDX_POS_X] = false;
        Assert.NotEqual(Color.Red.ToArgb(), Paint(control.graphPort1).GetPixel(122, 39).ToArgb());
    }

    [Fact]
    public void Ruler_click_moves_the_marker()
    {
        GraphEditorControl control = Open();
        // At offset 0 a frame is 12 px wide, as key frame 10 at x 120 shows, so x 60 is frame 5.
        Mouse(control.frameRuler1, "OnMouseDown", MouseButtons.Left, 60, 10);
        Assert.Equal(5, scene.MarkerPosition);
        // Offset 30 labels the ticks at 6, 18, ... as frames 2, 3, ...; x 66 is the tick of frame 7.
        control.frameRuler1.offset = 30;
        Mouse(control.frameRuler1, "OnMouseDown", MouseButtons.Left, 66, 10);
        Assert.Equal(7, scene.MarkerPosition);
    }

    [Fact]
    public void Keys_step_the_marker_and_key_the_pose_keeping_interpolation()
    {
        GraphPort port = Open().graphPort1;
        // From frame 0: right, right and left end at frame 1.
        port.key_down(port, new PreviewKeyDownEventArgs(Keys.Right));
        port.key_down(port, new PreviewKeyDownEventArgs(Keys.Right));
        port.key_down(port, new PreviewKeyDownEventArgs(Keys.Left));
        Assert.Equal(1, scene.MarkerPosition);
        PreviewKeyDownEventArgs arrow = new PreviewKeyDownEventArgs(Keys.Left);
        port.key_down(port, arrow);
        // Arrow keys must be marked as input keys, or WinForms uses them to move focus instead of
        // passing them to the port.
        Assert.True(arrow.IsInputKey);

        // C scrolls to a marker beyond the view even with tracking off.
        plugin.config.track_marker = false;
        scene.MarkerPosition = 100;
        Paint(port);
        port.key_down(port, new PreviewKeyDownEventArgs(Keys.C));
        // A negative AutoScrollPosition.X means the outer panel (the port's grandparent) has
        // scrolled to the right.
        Assert.True(((GraphPanel)port.Parent.Parent).AutoScrollPosition.X < 0);

        scene.MarkerPosition = 5;
        // Frame 5 lies between the keys; the layer's pose there is the frame 0 key, so the new key
        // sits at X 0 between the two old ones.
        port.key_down(port, new PreviewKeyDownEventArgs(Keys.Enter));
        Assert.Equal(new long[] { 0, 5, 10 }, new[] { layer.Frames[0].FrameNumber, layer.Frames[1].FrameNumber, layer.Frames[2].FrameNumber });
        Assert.Equal(0, layer.Frames[1].Position.X);

        layer.Frames[2].InterpolXA = new InterpolatePoint(1, 2);
        scene.MarkerPosition = 10;
        // Keying on an existing frame replaces that key in place, so the count stays 3 and the
        // handle set just before survives.
        port.key_down(port, new PreviewKeyDownEventArgs(Keys.Enter));
        Assert.Equal(3, layer.Frames.Count);
        Assert.Equal(new InterpolatePoint(1, 2), layer.Frames[2].InterpolXA);
    }

    [Fact]
    public void Left_drag_sets_a_position_key()
    {
        // Grabs the X key at frame 10 on row 42 and moves it up 20 px; at 10 px a unit that adds
        // 2, giving X 4, while Y stays -2.
        Drag(Open().graphPort1, 120, 42, 120, 22);
        Assert.Equal(4, layer.Frames[1].Position.X, 3);
        Assert.Equal(-2, layer.Frames[1].Position.Y, 3);
    }

    [Fact]
    public void Left_drag_reshapes_an_interpolation_handle_within_0_to_128()
    {
        // Handle A of X's segment 0..10 sits a quarter of the way along: (30, 57).
        Drag(Open().graphPort1, 30, 57, 200, 200);
        Assert.Equal(new InterpolatePoint(128, 0), layer.Frames[1].InterpolXA);
        // Only the handle moves; the key's value stays 2.
        Assert.Equal(2, layer.Frames[1].Position.X, 3);
    }

    [Fact]
    public void Left_drag_turns_a_rotation_key_about_the_local_axis_when_allowed()
    {
        GraphEditorControl control = Open();
        // Rotation 0 is on row 62. With rotation editing off, the drag leaves the angle at 0.
        Drag(control.graphPort1, 120, 62, 120, 52);
        Assert.Equal(0, layer.Frames[1].Quaternion.Angle, 3);

        plugin.config.edit_flags[GraphPort.IDX_EDIT_ROT] = true;
        // Moving up 10 px is one unit, so the key turns 1 rad about the bone's local Z axis, which
        // stays (0, 0, 1) for this bone.
        Drag(control.graphPort1, 120, 62, 120, 52);
        Assert.Equal(1, layer.Frames[1].Quaternion.Angle, 3);
        Assert.Equal(1, layer.Frames[1].Quaternion.Axis.Z, 3);
    }

    [Fact]
    public void Wheel_zoom_stays_within_3_to_800_pixels_a_unit()
    {
        GraphPort port = Open().graphPort1;
        // One notch up raises the scale from the 10 px a unit set in Open to 12.
        Mouse(port, "OnMouseWheel", MouseButtons.None, 0, 0, 120);
        Assert.Equal(12, port.graph_scale, 3);
        // Very large turns in either direction stop at the limits 800 and 3.
        Mouse(port, "OnMouseWheel", MouseButtons.None, 0, 0, 120 * 1000);
        Assert.Equal(800, port.graph_scale);
        Mouse(port, "OnMouseWheel", MouseButtons.None, 0, 0, -600);
        Assert.Equal(3, port.graph_scale);
    }

    [Fact]
    public void Update_hands_the_scene_over_every_refresh_div_th_call_and_Disabled_clears_it()
    {
        GraphEditorControl control = Open();
        int redraws = 0;
        control.graphPort1.Invalidated += (s, e) => redraws++;
        // Disabled drops the panel's scene; the next nine Update calls neither restore it nor
        // redraw.
        plugin.Disabled();
        Assert.Null(control.Scene);
        for (int i = 0; i < 9; i++)
            plugin.Update(i, 0);
        Assert.Null(control.Scene);
        Assert.Equal(0, redraws);
        // The tenth call since Disabled hands the scene back and redraws the port.
        plugin.Update(9, 0);
        Assert.Same(scene, control.Scene);
        Assert.NotEqual(0, redraws);
        // Dispose clears the panel's scene as well.
        plugin.Dispose();
        Assert.Null(control.Scene);
    }
}
