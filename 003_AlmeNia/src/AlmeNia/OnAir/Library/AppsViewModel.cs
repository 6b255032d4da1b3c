/*
 * Builds the data behind the apps menu for binding. The constructor creates two menu entries and
 * puts them into AppsMenu. It fills DawProcs with one DawItem per default pair, sorted by value,
 * and seeds ExclusionProcs with one default process name. Setters raise PropertyChanged so
 * bindings refresh, but changes inside the plain lists raise nothing.
 */
using AlmeNia.OnAir.Library.Optimizers.Models;
using AlmeNia.OnAir.Library.Properties;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AlmeNia.OnAir.Library
{
    public class AppsViewModel: INotifyPropertyChanged
    {
        /// <summary>
        /// A plain List, so entries added after construction do not update views bound to AppsMenu.
        /// </summary>
        List<Item> appsMenu = new List<Item>();
        ProcsModel _procsModel;
        bool _appsArrowIsOpen;
        MenuItem _dawMenuItem;
        List<Item> dawProcs = new List<Item>();
        private ObservableCollection<string> exclusionProcs = new ObservableCollection<string>();
        MenuItem _procsExclMenuItem;

        public AppsViewModel()
        {
            _procsModel = new ProcsModel();
            DawMenuItem = new MenuItem
            {
                Title = Resources.DAWS_EXCL,
                Name = DawModel.Daw_SubMenu,
                HasOptions = false,
                HelpText = "3"
            };
            // The entry is added after assigning the property, so the property and the menu list
            // hold the same MenuItem instance.
            appsMenu.Add(DawMenuItem);

            ProcsExclusionMenuItem = new MenuItem
            {
                Title = Resources.MORE_OPTS,
                Name = DawModel.More_Options,
                HasOptions = false,
                HelpText = "4"
            };
            appsMenu.Add(ProcsExclusionMenuItem);


            // Pairs are ordered by Value, so pairs (k1, "b") and (k2, "a") give the k2 item first;
            // each Key and Value go to the DawItem constructor in that order.
            foreach (var i in DawModel.DefaultDawPairs.OrderBy(d => d.Value))
            {
                dawProcs.Add(new DawItem(i.Key, i.Value));
            }

            // The collection is observable, so names added or removed later do update bound lists.
            foreach (var p in defaultExclusionProcs)
            {
                exclusionProcs.Add(p);
            }
        }

        public ObservableCollection<AppRecord> ProcessExclusionsOptions { get; set; } = new ObservableCollection<AppRecord>();

        public ObservableCollection<string> ExclusionProcs
        {
            get { return exclusionProcs; }
        }

        public List<Item> DawProcs
        {
            get { return dawProcs; }
            // Replacing the list raises no PropertyChanged, so views bound to the old list keep
            // showing it.
            set { dawProcs = value; }
        }

        public List<Item> AppsMenu
        {
            get { return appsMenu; }
        }

        public ProcsModel ProcessesModel
        {
            get
            {
                return _procsModel;
            }

            private set
            {
                _procsModel = value;
            }
        }

        public bool AppsArrowIsOpen
        {
            get { return _appsArrowIsOpen; }
            set
            {
                // PropertyChanged fires on every set, even when the value is unchanged.
                _appsArrowIsOpen = value;
                OnPropertyChanged();
            }
        }

        public MenuItem DawMenuItem
        {
            get
            {
                return _dawMenuItem;
            }
            set
            {
                _dawMenuItem = value;
                OnPropertyChanged();
            }
        }


        public MenuItem ProcsExclusionMenuItem
        {
            get
            {
                return _procsExclMenuItem;
            }
            set
            {
                _procsExclMenuItem = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Static and shared by all instances, but only read in the constructor, which copies each
        /// name into that instance's own collection.
        /// </summary>
        static string[] defaultExclusionProcs = new[] { "onair.exe" };

        /// <summary>
        /// CallerMemberName fills in the calling property's name when a setter calls this with no
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
