using AlmeNia.OnAir.Library.Persist;
using AlmeNia.OnAir.Library.Rpc;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace AlmeNia.OnAir.Library.Optimizers
{
    /// <summary>
    /// Base of every optimizer. Name is the class name and the key of its persisted entries; whether
    /// it is switched on is kept in the Settings table under IsOnKey.
    /// </summary>
    public abstract class OptItem : Item, INotifyPropertyChanged
    {
        private bool isOn;

        protected OptItem()
        {
            Name = GetType().Name;
        }

        public string Name { get; set; }
        public string Title { get; set; }
        public string HelpText { get; set; }
        public bool HasOptions { get; set; }
        public virtual bool IsGroup => false;

        /// <summary>
        /// Switching an optimizer stores its new state at once.
        /// </summary>
        public virtual bool IsOn
        {
            get => isOn;
            set
            {
                isOn = value;
                Persistence.UpsertSetting(IsOnKey, value.ToString());
                OnPropertyChanged(nameof(IsOn));
            }
        }

        public int PersistId { get; protected set; }

        public void ClearPersistId()
        {
            PersistId = 0;
        }

        protected Persistence Persistence => Locator.Persistence;
        protected A5ClientService Proxy => Locator.A5ClientService;
        protected OptViewModel OptVM => Locator.OptViewModel;

        private string IsOnKey => "IsOn-" + Name;

        /// <summary>
        /// Reads the stored state; one never stored takes the default of the optimizer's attribute.
        /// </summary>
        public void ReadIsOn()
        {
            var stored = Persistence.ReadSetting(IsOnKey);
            isOn = stored != null
                ? stored.Item2 == bool.TrueString
                : GetType().GetCustomAttribute<OptimizerItemAttribute>()?.IsOnByDefault == true;
            OnPropertyChanged(nameof(IsOn));
        }

        public abstract bool Activate();
        public abstract bool Deactivate();
        public abstract string ActivateText();
        public abstract string DeactivateText();
        public abstract bool ResetDefault();

        /// <summary>
        /// Reads back what a run that ended without stopping left in persistence, so that the next
        /// Deactivate can undo it: here the id of the entry under Name, which RemoveEntry(OptItem)
        /// removes.
        /// </summary>
        public virtual bool RestoreCrash()
        {
            var entry = Persistence.ReadEntry(Name);
            if (entry != null)
            {
                PersistId = entry.Item1;
            }
            return true;
        }

        public virtual List<string> ReadOptions()
        {
            return null;
        }

        public virtual int WriteOptions()
        {
            return 0;
        }

        public virtual void OptimizerOptionsClick(object sender, object meta)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
