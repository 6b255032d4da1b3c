using System.Runtime.CompilerServices;

namespace AlmeNia.OnAir.Library.Optimizers.Models
{
    public class AppRecord
    {
        public AppRecord()
        {
        }

        public string FriendlyName { get; set; }
        public string ProcName { get; set; }

        /// <summary>
        /// Gets or sets whether this is checked.
        /// </summary>
        /// <value>A <see cref="bool"/> value indicating whether this instance is checked.</value>
        public bool IsChecked { get; set; }
    }

}
