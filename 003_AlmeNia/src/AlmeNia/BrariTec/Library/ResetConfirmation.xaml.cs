using System.Windows;

namespace AlmeNia.BrariTec.Library
{
    /// <summary>
    /// Asks a yes or no question; ShouldReset tells whether the answer was yes.
    /// </summary>
    public partial class ResetConfirmation : Window
    {
        public ResetConfirmation(Window owner, string title, string prompt, string subprompt)
        {
            InitializeComponent();
            Owner = owner;
            Title = title;
            PromptText.Text = prompt;
            SubPromptText.Text = subprompt;
            YesButton.Content = Properties.Resources.YES;
            NoButton.Content = Properties.Resources.NO;
        }

        public bool ShouldReset { get; private set; }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            ShouldReset = true;
            Close();
        }
    }
}
