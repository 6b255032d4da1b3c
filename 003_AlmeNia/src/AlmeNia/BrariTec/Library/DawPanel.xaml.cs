using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace AlmeNia.BrariTec.Library
{
    /// <summary>
    /// Interaction logic for DawPanel.xaml
    /// </summary>
    public partial class DawPanel : Window, IPopPanel
    {
        private readonly ToggleButton _trigger;
        private IEnumerable _popItems;

        public DawPanel( IEnumerable itemList, Window owner, ToggleButton triggerButton = null)
        {
            Owner = owner; // Owner window is the one containing the trigger button of this panel...
            DataContext = this;
            _trigger = triggerButton;
            Loaded += DawPanel_Loaded;
            Items = itemList;
            InitializeComponent();
        }

        private void DawPanel_Loaded( object sender, RoutedEventArgs e )
        {
            if( _trigger != null ) // This panel was trigerred by a Toggle Button, which must be owned by the window owner...
            {
                Point pt = _trigger.PointToScreen( new Point( 0, 0 ) );
                var source = PresentationSource.FromVisual( _trigger );
                if( source != null )
                {
                    pt = source.CompositionTarget.TransformFromDevice.Transform( pt );
                }
                Left = pt.X + _trigger.ActualWidth + 4;
                Top = pt.Y - Height / 2 + _trigger.ActualHeight / 2 + 56; // Estimated title height is 56...
            }
            else // This panel is the main Options Panel, triggered by means of F12 key...
            {
                Left = ( SystemParameters.PrimaryScreenWidth - Width ) / 2;
                Top = ( SystemParameters.PrimaryScreenHeight - Height ) / 2;
            }
        }

        public IEnumerable Items
        {
            get => _popItems;
            set => _popItems = value;
        }

        public void SetTitle(String title)
        {
            TitleText.Text = title;
        }

        private void Window_MouseDown( object sender, MouseButtonEventArgs e )
        {
            if( e.ChangedButton == MouseButton.Left )
            {
                DragMove();
            }
        }

        public Object GetViewModel()
        {
            return Locator.AppsViewModel;
        }

        public Tuple<Int32, Int32> GetWidthAndHeight( Int32 numPanels )
        {
            Int32 width = 208;
            Int32 height = 240;
            return Tuple.Create( width, height );
        }
    }
}
