// Stand-in of the host program's plug-in API: the interfaces a plug-in implements and the scene
// objects it reads and edits, with only the members that the plug-in and the example host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DxMath;

namespace MikuMikuPlugin
{
    public interface IBasePlugin
    {
        Guid GUID { get; }
        string Description { get; }
        IWin32Window ApplicationForm { get; set; }
    }

    public interface IResidentPlugin : IBasePlugin
    {
        void Initialize();
        void Enabled();
        void Disabled();
        void Update(float Frame, float ElapsedTime);
    }

    public interface IButtonPlugin : IBasePlugin
    {
        string Text { get; }
        string EnglishText { get; }
        Image Image { get; }
        Image SmallImage { get; }
    }

    public interface IHaveScenePlugin
    {
        Scene Scene { get; set; }
    }

    public interface IHaveUserControl
    {
        UserControl CreateControl();
    }

    public interface ICanSavePlugin
    {
        System.IO.Stream OnSaveProject();
        void OnLoadProject(System.IO.Stream stream);
    }

    public enum SceneState { Editing, Playing }

    public class Scene
    {
        public long MarkerPosition { get; set; }
        public SceneState State { get; set; }
        public Model ActiveModel { get; set; }
    }

    public class Model
    {
        /// <summary>The model's bones; a bone's index is its bone id.</summary>
        public List<MikuMikuMoving.Plugin.Bone> Bones = new List<MikuMikuMoving.Plugin.Bone>();
    }

    [Flags]
    public enum BoneType { ROTATABLE = 1, MOVEABLE = 2 }

    public abstract class Bone
    {
        public string Name { get; set; }
        public Vector3 LocalAxisX { get; set; } = new Vector3(1, 0, 0);
        public Vector3 LocalAxisY { get; set; } = new Vector3(0, 1, 0);
        public Vector3 LocalAxisZ { get; set; } = new Vector3(0, 0, 1);
        public BoneType BoneFlags { get; set; }
        /// <summary>Bone id of the parent; negative for a root bone.</summary>
        public int ParentBoneID { get; set; } = -1;
        public List<MotionLayer> Layers = new List<MotionLayer>();
        public List<MotionLayer> SelectedLayers = new List<MotionLayer>();
    }

    public abstract class MotionLayer
    {
        private readonly Scene scene;
        private MotionData set_motion;
        private long set_frame;

        public MotionFrameCollection Frames = new MotionFrameCollection();

        protected MotionLayer(Scene scene)
        {
            this.scene = scene;
        }

        /// <summary>
        /// The layer's pose at the scene's marker: what was last set at this marker position, else
        /// the key at the marker, else the last key before it, else the first key.
        /// </summary>
        public MotionData CurrentLocalMotion
        {
            get
            {
                if (set_motion != null && set_frame == scene.MarkerPosition)
                    return set_motion;
                CMotionFrameData pose = Frames.Count > 0 ? Frames[0] : null;
                foreach (CMotionFrameData fd in Frames)
                {
                    if (fd.FrameNumber <= scene.MarkerPosition)
                        pose = fd;
                }
                return pose == null ? new MotionData(Vector3.Zero, Quaternion.Identity) : new MotionData(pose.Position, pose.Quaternion);
            }
            set
            {
                set_motion = value;
                set_frame = scene.MarkerPosition;
            }
        }
    }

    /// <summary>Key frames in ascending frame order, at most one a frame number.</summary>
    public class MotionFrameCollection : IEnumerable<CMotionFrameData>
    {
        private readonly List<MotionFrameData> frames = new List<MotionFrameData>();

        public int Count { get { return frames.Count; } }

        public CMotionFrameData this[int index] { get { return frames[index]; } }

        /// <summary>Inserts the key in frame order, replacing a key at the same frame number.</summary>
        public void AddKeyFrame(MotionFrameData frame)
        {
            int i = frames.FindIndex(f => f.FrameNumber >= frame.FrameNumber);
            if (i < 0)
                frames.Add(frame);
            else if (frames[i].FrameNumber == frame.FrameNumber)
                frames[i] = frame;
            else
                frames.Insert(i, frame);
        }

        public IEnumerator<CMotionFrameData> GetEnumerator() { return frames.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// Interpolation handle in the 0..128 box of a segment; X is time, Y the eased value.
    /// </summary>
    public struct InterpolatePoint
    {
        public int X;
        public int Y;

        public InterpolatePoint(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public class CMotionFrameData
    {
        public long FrameNumber { get; set; }
        public Vector3 Position { get; set; }
        public Quaternion Quaternion { get; set; }
        // Handles A and B of the segment that ends at this key; the defaults give a linear segment.
        public InterpolatePoint InterpolRA { get; set; } = new InterpolatePoint(32, 32);
        public InterpolatePoint InterpolRB { get; set; } = new InterpolatePoint(96, 96);
        public InterpolatePoint InterpolXA { get; set; } = new InterpolatePoint(32, 32);
        public InterpolatePoint InterpolXB { get; set; } = new InterpolatePoint(96, 96);
        public InterpolatePoint InterpolYA { get; set; } = new InterpolatePoint(32, 32);
        public InterpolatePoint InterpolYB { get; set; } = new InterpolatePoint(96, 96);
        public InterpolatePoint InterpolZA { get; set; } = new InterpolatePoint(32, 32);
        public InterpolatePoint InterpolZB { get; set; } = new InterpolatePoint(96, 96);
    }

    public class MotionFrameData : CMotionFrameData
    {
        public MotionFrameData(long frameNumber, Vector3 position, Quaternion rotation)
        {
            FrameNumber = frameNumber;
            Position = position;
            Quaternion = rotation;
        }
    }

    public class MotionData
    {
        public Vector3 Move { get; set; }
        public Quaternion Rotation { get; set; }

        public MotionData(Vector3 move, Quaternion rotation)
        {
            Move = move;
            Rotation = rotation;
        }
    }
}

namespace MikuMikuMoving.Plugin
{
    /// <summary>The host's bone, as the scene hands it out.</summary>
    public class Bone : MikuMikuPlugin.Bone { }

    /// <summary>The host's motion layer, as a bone hands it out.</summary>
    public class MotionLayer : MikuMikuPlugin.MotionLayer
    {
        public MotionLayer(MikuMikuPlugin.Scene scene) : base(scene) { }
    }
}
