using System.ComponentModel;

namespace SCADA.CommonLib
{
    /// <summary>
    /// Base of the settings models: raises PropertyChanged for the name a setter passes.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// 属性已更改后发生。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
