/*
 * Shows a grid of network cameras in a WPF control by laying them out in a Windows Forms panel.
 * Start sizes the panel from the config count and column count, creates one camera per config in
 * row-major order, then starts each with its config. Stop stops every camera and removes it from
 * the panel. The cameras list keeps config order, which is the index that GrabImage and
 * GrabAllImages use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace SCADA.NetCamera.HCNetSDKCom
{

    /// <summary>
    /// UctCHCNetGroupView.xaml 的交互逻辑
    /// </summary>
    [Description("海康网络相机视图")]
    public partial class UctCHCNetGroupView : UserControl, INotifyPropertyChanged
    {
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        bool isDisposed = false;
        /// <summary>
        /// Index i holds the camera for the i-th config and the i-th panel cell.
        /// </summary>
        private List<CHCNetCamera> cameras { get; set; } = new List<CHCNetCamera>();
        public UctCHCNetGroupView()
        {
            InitializeComponent();
        }
        public UctCHCNetGroupView(IEnumerable<NetCameraConfig> configs, int column = 1) : this()
        {
            Start(configs, column);
        }
        public void Start(IEnumerable<NetCameraConfig> configs, int column = 1)
        {
            // A second Start replaces the cameras and the layout of the first.
            Stop();
            this.CameraPannel.ColumnStyles.Clear();
            this.CameraPannel.RowStyles.Clear();
            CameraPannel.ColumnCount = column;
            for (int i = 0; i < CameraPannel.ColumnCount; i++)
            {
                this.CameraPannel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, (float)(100.0 / this.CameraPannel.ColumnCount)));
            }
            // Rows round up, so five configs in two columns give three rows, with the last row
            // half full.
            this.CameraPannel.RowCount = (int)Math.Ceiling(configs.Count() * 1.0 / column);
            // A single row gets no row styles.
            if (this.CameraPannel.RowCount > 1)
            {
                for (int i = 0; i < CameraPannel.RowCount; i++)
                {
                    this.CameraPannel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, (float)(100.0 / this.CameraPannel.RowCount)));
                }
            }
            var cfgs = configs.ToList();
            for (int i = 0; i < cfgs.Count; i++)
            {
                CHCNetCamera cam = new CHCNetCamera() { Dock = System.Windows.Forms.DockStyle.Fill };
                // Cells fill row by row: for i = 5 and column = 2 the camera lands in column 1,
                // row (5 - 1) / 2 = 2.
                this.CameraPannel.Controls.Add(cam, i % column, (i - i % column) / column);
                this.cameras.Add(cam);
            }
            // Every camera is placed in its cell before any camera is started.
            for (int i = 0; i < cfgs.Count; i++)
            {
                this.cameras[i].Start(cfgs[i]);
            }
        }
        public void Stop()
        {
            foreach (var item in cameras)
            {
                item.Stop();
                this.CameraPannel.Controls.Remove(item);
            }
            this.cameras.Clear();
        }
        /// <summary>
        /// An index outside the camera list throws from the list indexer.
        /// </summary>
        public bool GrabImage(int index, string path)
        {
            return this.cameras[index].GrabImage(path);
        }
        /// <summary>
        /// Paths pair with cameras by position, so at least one path per camera is needed and any
        /// extra paths are ignored.
        /// </summary>
        public IEnumerable<bool> GrabAllImages(IEnumerable<string> paths)
        {
            List<bool> ret = new List<bool>();
            var list = paths.ToList();
            for (int i = 0; i < cameras.Count; i++)
            {
                ret.Add(this.cameras[i].GrabImage(list[i]));
            }
            return ret;
        }
    }
}
