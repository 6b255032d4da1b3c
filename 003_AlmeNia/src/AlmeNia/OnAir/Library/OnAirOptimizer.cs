using AlmeNia.OnAir.Library.Optimizers;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace AlmeNia.OnAir.Library
{
    /// <summary>
    /// Starts and stops the switched-on optimizers together. The setting "OnOff" holds whether they
    /// are active, so that a start after a crash finds an active state.
    /// </summary>
    public class OnAirOptimizer
    {
        private const string ON_OFF = "OnOff";
        private readonly OptViewModel optvm;
        private readonly bool showToasts;
        private readonly ManualResetEvent idle = new ManualResetEvent(true);

        public OnAirOptimizer(OptViewModel optvm, bool showToasts)
        {
            this.optvm = optvm;
            this.showToasts = showToasts;
        }

        public bool IsActive { get; set; }

        public int GetNumberOptimizersSet()
        {
            return optvm.ListOptimizers.Count(o => o.IsOn);
        }

        public bool ActivateAll()
        {
            return Switch(true);
        }

        public bool DeactivateAll()
        {
            return Switch(false);
        }

        private bool Switch(bool activate)
        {
            idle.Reset();
            try
            {
                var success = true;
                var texts = new List<string>();
                foreach (var item in optvm.ListOptimizers.Where(o => o.IsOn))
                {
                    success &= activate ? item.Activate() : item.Deactivate();
                    texts.Add(activate ? item.ActivateText() : item.DeactivateText());
                }
                IsActive = activate;
                Locator.Persistence.UpsertSetting(ON_OFF, activate.ToString());
                optvm.IsChecked = activate;
                optvm.OnStateChanged(activate);
                var message = string.Join("\n", texts.Where(t => !string.IsNullOrEmpty(t)));
                if (message.Length > 0)
                {
                    ShowToast(message);
                }
                return success;
            }
            finally
            {
                idle.Set();
            }
        }

        /// <summary>
        /// The Yes of the toast shown when a recording program starts; it runs on the UI thread.
        /// </summary>
        public void AutomaticallyStartOptimizer()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!IsActive)
                {
                    optvm.StartOptimizerCommand.Execute(null);
                }
            });
        }

        /// <summary>
        /// Waits until no start or stop is under way.
        /// </summary>
        public bool WaitForEvent(int ms)
        {
            return idle.WaitOne(ms);
        }

        public void ShowToast(string text)
        {
            if (showToasts)
            {
                new ToastContentBuilder().AddText(text).Show();
            }
        }
    }
}
