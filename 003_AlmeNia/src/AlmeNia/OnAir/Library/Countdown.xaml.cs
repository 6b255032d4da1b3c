/*
 * A dialog that counts down from fifteen seconds, updating the bound text once a second on the UI
 * thread. It confirms with DialogResult true when time runs out, or returns false if Cancel is
 * clicked. Both paths stop the timer first, and so does closing the window.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.ComponentModel;


namespace AlmeNia.OnAir.Library
{
    /// <summary>
    /// Interaction logic for Countdown.xaml
    /// </summary>
    public partial class Countdown : Window, INotifyPropertyChanged
    {
        DispatcherTimer dispatcherTimer;
        TimeSpan time;
        const int numSecsCountdown = 15;

        public Countdown()
        {
            InitializeComponent();
            DataContext = this;
            time = TimeSpan.FromSeconds(numSecsCountdown);
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Interval = TimeSpan.FromSeconds(1);
            dispatcherTimer.Tick += DispatcherTimer_Tick;
            // Closing the window any other way, its close button included, stops the timer too.
            Closed += (s, e) => dispatcherTimer.Stop();
            dispatcherTimer.Start();
        }
        void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The check comes before the decrement, so ticks 1–15 show 00:00:14 down to 00:00:00
            // and tick 16 confirms, about sixteen seconds after opening.
            if (time == TimeSpan.Zero)
            {
                dispatcherTimer.Stop();
                // Setting DialogResult throws unless the window was opened with ShowDialog.
                DialogResult = true;
                Close();
                return;
            }
            time = time.Add(TimeSpan.FromSeconds(-1));
            CountDownTime = time.ToString("c");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts empty, so the text stays blank until the first tick.
        /// </summary>
        string _countdown = string.Empty;

        public string CountDownTime
        {
            get { return _countdown; }
            set
            {
                _countdown = value;
                OnPropertyChanged();
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Stopping first keeps a pending tick from confirming a dialog the user cancelled.
            dispatcherTimer.Stop();
            DialogResult = false;
            Close();
        }
    }
}
