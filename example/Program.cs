// The example host: plays the host program's part for the plug-in, and no more. It builds a scene
// of one model, loads the plug-in, docks its panel, calls Update on every timer tick and hands the
// plug-in the project settings file given on the command line.
using System;
using System.IO;
using System.Windows.Forms;
using DxMath;
using MikuMikuPlugin;
using MMM_GraphEditor;
using Bone = MikuMikuMoving.Plugin.Bone;
using MotionLayer = MikuMikuMoving.Plugin.MotionLayer;

/// <summary>
/// Holds the one scene that AddBone fills and Main hands to the plug-in; Main must set
/// scene.ActiveModel before the first AddBone call, since AddBone appends to that model.
/// </summary>
static class Program
{
    static Scene scene = new Scene();

    // Adds a bone with one motion layer whose keys are (frame, position X/Y/Z, rotation angle about a tilted axis, handle X).
    static void AddBone(string name, BoneType flags, int parent, float tilt, params float[][] keys)
    {
        Bone bone = new Bone() { Name = name, BoneFlags = flags, ParentBoneID = parent };
        // Turns the local X axis by tilt radians within the XY plane and makes Y perpendicular to
        // it, so the pair stays orthonormal; tilt 0 keeps (1, 0, 0) and (0, 1, 0), while tilt 0.5
        // gives X ≈ (0.878, 0.479, 0) and Y ≈ (-0.479, 0.878, 0).
        bone.LocalAxisX = new Vector3((float)Math.Cos(tilt), (float)Math.Sin(tilt), 0);
        bone.LocalAxisY = new Vector3(-(float)Math.Sin(tilt), (float)Math.Cos(tilt), 0);
        MotionLayer layer = new MotionLayer(scene);
        foreach (float[] k in keys)
        {
            // Every key of every bone turns about the same axis (0.3, 1, 0.5); only the angle k[4]
            // differs, and the cast drops any fraction of the frame k[0].
            MotionFrameData fd = new MotionFrameData((long)k[0], new Vector3(k[1], k[2], k[3]),
                Quaternion.RotationAxis(new Vector3(0.3f, 1, 0.5f), k[4]));
            // Handle A sits at (k[5], 10) and handle B mirrors it at (128 - k[5], 118); 20 gives
            // (20, 10) and (108, 118). Handles not set here keep the linear defaults (32, 32) and
            // (96, 96).
            fd.InterpolXA = fd.InterpolRA = new InterpolatePoint((int)k[5], 10);
            fd.InterpolYB = fd.InterpolRB = new InterpolatePoint(128 - (int)k[5], 118);
            layer.Frames.AddKeyFrame(fd);
        }
        bone.Layers.Add(layer);
        // Appending makes the bone's id its index in Bones, so a later call's parent argument
        // counts earlier AddBone calls from 0.
        scene.ActiveModel.Bones.Add(bone);
    }

    [STAThread]
    static void Main(string[] args)
    {
        scene.ActiveModel = new Model();
        // Each row is frame, X, Y, Z, angle, handle X. For example, {10, 2, 5, -1, 0.8, 60} keys
        // frame 10 at (2, 5, -1), turned 0.8 rad, with handle A at (60, 10).
        AddBone("center", BoneType.MOVEABLE | BoneType.ROTATABLE, -1, 0,
            new float[] { 0, 0, 0, 0, 0, 20 }, new float[] { 10, 2, 5, -1, 0.8f, 60 },
            new float[] { 25, -3, 8, 2, -1.2f, 100 }, new float[] { 40, 1, 2, 4, 2.0f, 30 });
        // Parent 0 is "center"; this bone only rotates, so all its positions are zero.
        AddBone("upper body", BoneType.ROTATABLE, 0, 0.5f,
            new float[] { 0, 0, 0, 0, 0.2f, 40 }, new float[] { 15, 0, 0, 0, 1.5f, 90 },
            new float[] { 30, 0, 0, 0, -0.7f, 64 });
        AddBone("arm", BoneType.ROTATABLE, 1, -0.8f,
            new float[] { 5, 0, 0, 0, -1, 64 }, new float[] { 20, 0, 0, 0, 2.5f, 20 });

        Form form = new Form() { Width = 1000, Height = 600 };
        // The host gives the plug-in its scene and form before Initialize, then creates the panel
        // before calling Enabled.
        GraphEditor plugin = new GraphEditor() { Scene = scene, ApplicationForm = form };
        plugin.Initialize();
        Control panel = plugin.CreateControl();
        panel.Dock = DockStyle.Fill;
        plugin.Enabled();
        // The settings path is optional. A path whose file does not exist yet is skipped on load
        // but still written on close.
        string settings = args.Length > 0 ? args[0] : null;
        if (settings != null && File.Exists(settings))
            using (FileStream file = File.OpenRead(settings))
                plugin.OnLoadProject(file);
        form.Text = plugin.Description;

        ListBox bones = new ListBox() { Dock = DockStyle.Left, Width = 120 };
        foreach (Bone bone in scene.ActiveModel.Bones)
            bones.Items.Add(bone.Name);
        // Clears the selected layers of every bone and selects the first layer of the bone whose
        // name matches the list entry.
        bones.SelectedIndexChanged += (s, e) =>
        {
            foreach (Bone bone in scene.ActiveModel.Bones)
            {
                bone.SelectedLayers.Clear();
                if (bone.Name.Equals(bones.SelectedItem))
                    bone.SelectedLayers.Add(bone.Layers[0]);
            }
        };
        // Setting the index raises SelectedIndexChanged, so "center" starts out selected.
        bones.SelectedIndex = 0;

        ToolStrip tools = new ToolStrip();
        ToolStripButton button = new ToolStripButton(plugin.Text, plugin.Image) { TextImageRelation = TextImageRelation.ImageAboveText };
        button.Click += (s, e) => panel.Visible = !panel.Visible;
        ToolStripButton play = new ToolStripButton("Play");
        play.Click += (s, e) =>
        {
            scene.State = scene.State == SceneState.Playing ? SceneState.Editing : SceneState.Playing;
            play.Text = scene.State == SceneState.Playing ? "Stop" : "Play";
        };
        tools.Items.Add(button);
        tools.Items.Add(play);

        form.Controls.Add(panel);
        form.Controls.Add(bones);
        form.Controls.Add(tools);

        // A 33 ms tick gives about 30 frames a second; each Update reports 0.033 s as elapsed
        // time.
        Timer timer = new Timer() { Interval = 33 };
        timer.Tick += (s, e) =>
        {
            if (scene.State == SceneState.Playing)
                scene.MarkerPosition++;
            // Runs while editing too, so the plug-in sees marker moves made by hand as well as by
            // playback.
            plugin.Update(scene.MarkerPosition, timer.Interval / 1000f);
        };
        timer.Start();

        form.FormClosing += (s, e) =>
        {
            // Stopping the timer first keeps Update from running after Disabled and Dispose below.
            timer.Stop();
            if (settings != null)
                using (FileStream file = File.Create(settings))
                {
                    // The returned stream may be left at its end, so it is rewound before copying.
                    // File.Create empties any earlier settings file.
                    Stream saved = plugin.OnSaveProject();
                    saved.Seek(0, SeekOrigin.Begin);
                    saved.CopyTo(file);
                }
            plugin.Disabled();
            plugin.Dispose();
        };
        Application.Run(form);
    }
}
