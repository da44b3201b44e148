/*
 * Plugs the graph editor into the host as a resident, button, scene and saving plugin. Initialize
 * creates the Config object, and CreateControl later gives that same object to the
 * GraphEditorControl it builds, so both share settings. Update redraws the control on only some of
 * the host's calls and passes it the current Scene each time. Saving a project writes Config as
 * XML; loading copies fields into the existing object so the control keeps its reference. Disabled
 * and Dispose clear the control's scene.
 */
using System;
using MikuMikuPlugin;
using System.Windows.Forms;


namespace MMM_GraphEditor
{
    public class GraphEditor : IResidentPlugin, IButtonPlugin, IHaveScenePlugin, IHaveUserControl, ICanSavePlugin, IBasePlugin, IDisposable
    {
        // ------ GUI control ------
        protected GraphEditorControl control { get; set; }

        // ------ parameter of refresh control ------
        public int refresh_div = 10;
        /// <summary>
        /// Counts Update calls between two refreshes.
        /// </summary>
        private int refresh_counter = 0;

        // ------ Configuration -----
        public Config config;
        //  serializable
        public class Config
        {
            public int     euler_rot_order   = 0; // [swing=0; (x,y,z order)=1; euler=2]
            public bool    track_yzero       = false;
            public bool    track_marker      = true;
            public bool[]  render_flags      = {true, true, true, true, true, true};
            public bool[]  edit_flags        = {true, true, false};
        }


        // ****** function of IResidentPlugin ******

        // プラグインが無効にされた
        public void Disabled()
        {
            control.Scene = null;
        }

        // プラグインが有効にされた
        public void Enabled() { }

        // プラグインが読み込まれた
        public void Initialize()
        {
            // Must run before CreateControl, which passes this object to the control.
            config = new Config();
        }

        // Model、Music、Cameraが更新される前
        public void Update(float Frame, float ElapsedTime)
        {
            if (control != null && Scene != null)
            {
                // Refreshes once every refresh_div calls, playing or editing: with 10, on the
                // 1st, 11th and 21st call. refresh_div must stay above zero or the modulo throws.
                if (refresh_counter % refresh_div == 0) // 間引き
                {
                    // Resetting keeps the counter small; the increment below then makes it 1, so
                    // the next redraw comes refresh_div calls later.
                    refresh_counter = 0;
                    // The scene is handed over on each redraw, which also restores it after
                    // Disabled cleared it.
                    control.Scene = Scene;
                    control.Refresh();
                }
                refresh_counter++;
            }
        }

        // ****** functions of IHaveScenePlugin ******
        public Scene Scene { get; set; }

        // ****** functions of IBasePlugin ******
        public IWin32Window ApplicationForm { get; set; }
        public string Description
        {
            get { return "Graph Editor Plugin"; }
        }
        public Guid GUID
        {
            // Constant, so the same identifier is returned on every run.
            get { return new Guid("70aa3704-075e-11e3-aa77-a7f2b782a7bd"); }
        }

        // ****** functions of IDisposable ******
        public void Dispose()
        {
            control.Scene = null;
        }

        // ****** functions of ICanSavePlugin ******
        public System.IO.Stream OnSaveProject()
        {
            // Config goes to the host as XML in an in-memory stream.
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Config));
            serializer.Serialize(stream, config);
            return stream;
        }

        public void OnLoadProject(System.IO.Stream stream)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Config));
            try
            {
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                // The reader rejects DTDs and resolves no external resources.
                settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream, settings);
                Config _config = (Config)serializer.Deserialize(reader);
                Type _cs = typeof(Config);
                // Copies each public instance field of the loaded copy into the existing config
                // instead of replacing it, because the control holds the same reference from
                // CreateControl.
                foreach (System.Reflection.MemberInfo m in _cs.GetMembers())
                {
                    if (m.MemberType.Equals(System.Reflection.MemberTypes.Field))
                    {
                        System.Reflection.FieldInfo f = _cs.GetField(m.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                        f.SetValue(config, f.GetValue(_config));
                    }
                }
                // Pushes the loaded values into the control's UI.
                control.UpdateUIStateByConfig();
            }
            catch (Exception) { }
            finally{
                // Rewound whether or not loading worked; if parsing throws, config keeps its
                // previous values.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
            }
        }

        // ****** functions of IButtonPlugin ******
        private const String func_label = "Editor";
        public string EnglishText
        {
            // Two-line button caption, identical to Text.
            get { return "Graph" + Environment.NewLine + func_label; }
        }
        public System.Drawing.Image Image
        {
            get { return MMM_GraphEditor.Properties.Resources.mmm_graph_icon36; }
        }

        public System.Drawing.Image SmallImage
        {
            get { return MMM_GraphEditor.Properties.Resources.mmm_graph_icon24; }
        }
        public string Text
        {
            get { return "Graph" + Environment.NewLine + func_label; }
        }

        // ****** functions of IHaveUserControl ******
        public UserControl CreateControl()
        {
            // Each call builds a new control and replaces the one that Update and the load path
            // refer to.
            this.control = new GraphEditorControl();
            this.control.config = this.config;
            this.control.UpdateUIStateByConfig();
            return this.control;
        }
    }
}
