/*
 * Performs a one-shot action: Activate empties the Recycle Bin through OptHelper and returns its
 * result. There is nothing to undo, so Deactivate and ResetDefault simply return true.
 */
namespace AlmeNia.OnAir.Library.Optimizers
{
    [OptimizerItem(OptCategory.Actions, true, false)]
    public class EmptyRecycleBin : OptItem
    {
        public EmptyRecycleBin()
        {
            Title = Properties.Resources.RECYCLEBIN_DESC;
            HelpText = Properties.Resources.RECYCLEBIN_HELP;
       }

        public override bool Deactivate()
        {
            return true;
        }

        /// <summary>
        /// Empty because deactivation has no user-visible action.
        /// </summary>
        public override string DeactivateText() => string.Empty;

        public override bool Activate()
        {
            return OptHelper.EmptyRecycleBin();
        }

        public override string ActivateText()
        {
            return Properties.Resources.RECYCLEBIN_ACTIVATE;
        }

        public override bool ResetDefault()
        {
            return true;
        }
    }
}
