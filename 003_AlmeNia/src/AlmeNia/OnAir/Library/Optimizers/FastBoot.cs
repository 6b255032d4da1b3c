/*
 * Switches the system fast-boot setting through Proxy and blocks until each async call completes.
 * On success, Activate persists an empty entry under this optimizer's name, which marks the
 * setting as changed. Deactivate and ResetDefault both turn fast boot off through the proxy and
 * remove that entry only when the proxy reports success.
 */
using System.Threading.Tasks;

namespace AlmeNia.OnAir.Library.Optimizers
{
    [OptimizerItem(OptCategory.Actions, true, false)]
    public class FastBoot : OptItem
    {
        public FastBoot()
        {
            Title = Properties.Resources.FASTBOOT_DESC;
            HelpText = Properties.Resources.FASTBOOT_HELP;
        }

        public override bool Deactivate()
        {
            var success = false;
            // The async proxy call runs on a pool thread, and Wait blocks the caller until it
            // completes, so success is set before it is returned.
            Task.Run(async () =>
            {
                success = await Proxy.DeactivateFastBoot();
                if (success)
                {
                    Persistence.RemoveEntry(this);
                }
            }).Wait();
            return success;
        }

        public override string DeactivateText() => Properties.Resources.FASTBOOT_DEACTIVATE;

        public override bool Activate()
        {
            var success = false;
            Task.Run(async () =>
            {
                success = await Proxy.ActivateFastBoot();
                if (success)
                {
                    // The entry carries no data; its presence alone marks that fast boot was
                    // switched.
                    PersistId = Persistence.WriteEntry(Name, string.Empty);
                }
            }).Wait();
            return success;
        }

        public override string ActivateText()
        {
            return Properties.Resources.FASTBOOT_ACTIVATE;
        }

        public override bool ResetDefault()
        {
            var success = true;
            // Success starts true, but the proxy result replaces it before return.
            Task.Run(async () =>
            {
                success = await Proxy.DeactivateFastBoot();
                if (success)
                {
                    Persistence.RemoveEntry(this);
                }
            }).Wait();
            return success;
        }
    }
}
