using AlmeNia.OnAir.Library.Optimizers;
using System;
using System.Windows;

namespace AlmeNia.OnAir.Library
{
    /// <summary>
    /// The master switch and the optimizers, each with its switch and, where it has them, its options.
    /// </summary>
    public partial class MainWindow : Window
    {
        private static MainWindow mainWindow;

        public MainWindow()
        {
            InitializeComponent();
            Title = Properties.Resources.APP_NAME;
            MasterSwitch.Content = Properties.Resources.MASTER_TITLE;
            DataContext = Locator.OptViewModel;
        }

        /// <summary>
        /// The one main window, made anew after it was closed.
        /// </summary>
        public static MainWindow GetMainWindow => mainWindow ??= new MainWindow();

        protected override void OnClosed(EventArgs e)
        {
            mainWindow = null;
            base.OnClosed(e);
        }

        private void OptionsButton_Click(object sender, RoutedEventArgs e)
        {
            var item = (OptItem)((FrameworkElement)sender).DataContext;
            item.OptimizerOptionsClick(sender, null);
        }
    }
}
