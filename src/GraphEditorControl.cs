using System;
using System.Windows.Forms;
using MikuMikuPlugin;

namespace MMM_GraphEditor
{
    /// <summary>
    /// The plug-in's panel: a strip of settings above the frame ruler and the graph.
    /// </summary>
    public partial class GraphEditorControl : UserControl
    {
        public GraphEditor.Config config;

        // Check boxes in the order of Config.render_flags and Config.edit_flags.
        private CheckBox[] render_checks;
        private CheckBox[] edit_checks;

        // Set while UpdateUIStateByConfig fills the controls, so their change events don't
        // write half-updated values back into config.
        private bool updating_ui = false;

        public GraphEditorControl()
        {
            InitializeComponent();
            render_checks = new CheckBox[] { checkBoxPosX, checkBoxPosY, checkBoxPosZ, checkBoxRotR, checkBoxRotP, checkBoxRotY };
            edit_checks = new CheckBox[] { checkBoxEditPos, checkBoxEditPosIp, checkBoxEditRot };
        }

        public Scene Scene
        {
            get { return graphPort1.Scene; }
            set { graphPort1.Scene = value; }
        }

        /// <summary>
        /// Makes the settings controls show the values of config.
        /// </summary>
        public void UpdateUIStateByConfig()
        {
            updating_ui = true;
            for (int i = 0; i < render_checks.Length; i++)
                render_checks[i].Checked = config.render_flags[i];
            for (int i = 0; i < edit_checks.Length; i++)
                edit_checks[i].Checked = config.edit_flags[i];
            checkBoxTrackMarker.Checked = config.track_marker;
            checkBoxTrackYZero.Checked = config.track_yzero;
            comboBoxEulerRotOrder.SelectedIndex = config.euler_rot_order;
            updating_ui = false;
        }

        // Writes the settings controls back into config and redraws the graph.
        private void setting_changed(object sender, EventArgs e)
        {
            if (updating_ui) return;
            for (int i = 0; i < render_checks.Length; i++)
                config.render_flags[i] = render_checks[i].Checked;
            for (int i = 0; i < edit_checks.Length; i++)
                config.edit_flags[i] = edit_checks[i].Checked;
            config.track_marker = checkBoxTrackMarker.Checked;
            config.track_yzero = checkBoxTrackYZero.Checked;
            config.euler_rot_order = comboBoxEulerRotOrder.SelectedIndex;
            graphPort1.Refresh();
        }

        private void panel_resize(object sender, EventArgs e)
        {
            graphPort1.fitSize();
        }
    }
}
