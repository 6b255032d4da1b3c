/*
 * A window that shows a list of feature strings, which are filled in by calling SetFeatures.
 */
using System.Collections.Generic;
using System.Windows;

namespace AlmeNia.OnAir.Library
{
    /// <summary>
    /// Interaction logic for FeatureDlg.xaml
    /// </summary>
    public partial class FeatureDlg : Window
    {
        public FeatureDlg()
        {
            InitializeComponent();
        }
        public void SetFeatures(List<string> features)
        {
            // The strings are appended in order, so calling this again adds to the list rather
            // than replacing it.
            foreach (var i in features)
            {
                FeatureListbox.Items.Add(i);
            }
        }
    }
}
