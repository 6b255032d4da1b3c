using AlmeNia.BrariTec.Library;
using AlmeNia.OnAir.Library.Optimizers;
using AlmeNia.OnAir.Library.Properties;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace AlmeNia.OnAir.Library
{
    /// <summary>
    /// The optimizers, found by their OptimizerItem attribute, their categories and the commands of
    /// the tray menu and the main window.
    /// </summary>
    public class OptViewModel : ViewModelBase
    {
        private bool isChecked;
        private bool isActionGroupChecked;
        private bool isServiceGroupChecked;
        private int numOptimizers;
        private bool aboutOpen;
        private GroupBase actionGroupOptimizer;
        private GroupBase serviceGroupOptimizer;
        private readonly ObservableCollection<OptItem> categoryServices = new ObservableCollection<OptItem>();

        public event EventHandler<bool> StateChanged;

        public OptViewModel()
        {
            Type[] types;
            try
            {
                types = typeof(OptItem).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Without WPF (Mono), the windows can't load; the optimizers still do.
                types = e.Types.Where(t => t != null).ToArray();
            }
            var optimizerTypes = from t in types
                                 let a = t.GetCustomAttribute<OptimizerItemAttribute>()
                                 where a != null && a.Enabled && a.Category != OptCategory.Group
                                 select new { Type = t, a.Category };
            foreach (var o in optimizerTypes)
            {
                var item = (OptItem)Activator.CreateInstance(o.Type);
                ListOptimizers.Add(item);
                if (o.Category == OptCategory.Actions)
                {
                    CategoryActions.Add(item);
                }
                else if (o.Category == OptCategory.Services)
                {
                    categoryServices.Add(item);
                }
            }

            ClickIconCommand = new RelayCommand(() =>
            {
                var window = MainWindow.GetMainWindow;
                window.Show();
                window.Activate();
            });
            StartOptimizerCommand = new RelayCommand(() =>
            {
                if (Optimizer.IsActive)
                {
                    Optimizer.DeactivateAll();
                }
                else
                {
                    Optimizer.ActivateAll();
                }
            });
            ResetDefaultsCommand = new RelayCommand(() =>
            {
                var confirmation = new ResetConfirmation(null, Resources.RESET_TEXT, Resources.RESET_PROMPT, Resources.RESET_SUBPROMPT);
                confirmation.ShowDialog();
                if (confirmation.ShouldReset)
                {
                    foreach (var item in ListOptimizers)
                    {
                        item.ResetDefault();
                    }
                    Optimizer.ShowToast(Resources.RESET_TOAST);
                }
            });
            AboutCommand = new RelayCommand(() =>
            {
                aboutOpen = true;
                new AboutDialog().Show();
            }, () => !aboutOpen);
        }

        public List<OptItem> ListOptimizers { get; } = new List<OptItem>();

        public ObservableCollection<OptItem> CategoryActions { get; } = new ObservableCollection<OptItem>();

        /// <summary>
        /// ActionsGroup reads CategoryActions through the Locator, so the groups are made after the
        /// view model.
        /// </summary>
        public GroupBase ActionGroupOptimizer => actionGroupOptimizer ??= new ActionsGroup();

        public GroupBase ServiceGroupOptimizer => serviceGroupOptimizer ??= new GroupBase { Title = Resources.SERVICES, OptItems = categoryServices };

        public OnAirOptimizer Optimizer { get; set; }

        public bool IsChecked
        {
            get => isChecked;
            set => Set(ref isChecked, value);
        }

        public bool IsActionGroupChecked
        {
            get => isActionGroupChecked;
            set => Set(ref isActionGroupChecked, value);
        }

        public bool IsServiceGroupChecked
        {
            get => isServiceGroupChecked;
            set => Set(ref isServiceGroupChecked, value);
        }

        public int NumOptimizers
        {
            get => numOptimizers;
            set => Set(ref numOptimizers, value);
        }

        public RelayCommand ClickIconCommand { get; }
        public RelayCommand StartOptimizerCommand { get; }
        public RelayCommand ResetDefaultsCommand { get; }
        public RelayCommand AboutCommand { get; }

        /// <summary>
        /// Each switched-on optimizer reads back what the crashed run left, so that the next stop
        /// undoes it.
        /// </summary>
        public void RestoreFromCrash()
        {
            foreach (var item in ListOptimizers.Where(i => i.IsOn))
            {
                item.RestoreCrash();
            }
        }

        public void AboutDlgClosed()
        {
            aboutOpen = false;
        }

        internal void OnStateChanged(bool active)
        {
            StateChanged?.Invoke(this, active);
        }
    }
}
