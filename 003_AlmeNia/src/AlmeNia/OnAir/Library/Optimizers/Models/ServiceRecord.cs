using System.ServiceProcess;

namespace AlmeNia.OnAir.Library.Optimizers.Models
{
    /// <summary>
    /// An installed Windows service, whether it is on the non-essential list, and the changes made
    /// to that in the options dialog before they are applied.
    /// </summary>
    public class ServiceRecord
    {
        public ServiceController SvcController { get; set; }
        public string ServiceName => SvcController.ServiceName;
        public string Name => SvcController.DisplayName;
        public bool NonEssential { get; set; }
        public bool TemporaryAdd { get; set; }
        public bool TemporaryDelete { get; set; }
        public ServiceControllerStatus ChangeStatus { get; set; }
    }
}
