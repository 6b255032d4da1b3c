/*
 * Places a splash window at the bottom-right of the primary screen through WinLeft and WinTop,
 * which raise PropertyChanged when set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace AlmeNia.OnAir
{
    public partial class SplashScreen : Window, INotifyPropertyChanged
    {
        public SplashScreen()
        {
            InitializeComponent();
            DataContext = this;
            // The window is its own DataContext, so bindings read these values. For a 1920×1080
            // screen and a 400×300 window, WinLeft is 1520 and WinTop is 1080 − 300 − 15 = 765.
            WinLeft = SystemParameters.PrimaryScreenWidth - Width;
            WinTop = SystemParameters.PrimaryScreenHeight - Height - 15;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null!)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private double _winLeft;
        private double _winTop;

        public double WinLeft
        {
            get => _winLeft;
            set
            {
                _winLeft = value;
                OnPropertyChanged(nameof(WinLeft));
            }
        }

        public double WinTop
        {
            get => _winTop;
            set
            {
                _winTop = value;
                OnPropertyChanged(nameof(WinTop));
            }
        }
    }
}
