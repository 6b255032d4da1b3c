using System.Collections.ObjectModel;
using System.Linq;

namespace AlmeNia.OnAir.Library.Optimizers
{
    /// <summary>
    /// The optimizer of a category: it is on when all of its optimizers are, and switching it
    /// switches them all.
    /// </summary>
    public class GroupBase : OptItem
    {
        public ObservableCollection<OptItem> OptItems { get; set; } = new ObservableCollection<OptItem>();

        public override bool IsGroup => true;

        public override bool IsOn
        {
            get => OptItems.Count > 0 && OptItems.All(i => i.IsOn);
            set
            {
                foreach (var item in OptItems)
                {
                    item.IsOn = value;
                }
                OnPropertyChanged(nameof(IsOn));
            }
        }

        public override bool Activate() => OptItems.Where(i => i.IsOn).Aggregate(true, (ok, i) => i.Activate() && ok);

        public override bool Deactivate() => OptItems.Where(i => i.IsOn).Aggregate(true, (ok, i) => i.Deactivate() && ok);

        public override string ActivateText() => string.Join("\n", OptItems.Where(i => i.IsOn).Select(i => i.ActivateText()));

        public override string DeactivateText() => string.Join("\n", OptItems.Where(i => i.IsOn).Select(i => i.DeactivateText()));

        public override bool ResetDefault() => OptItems.Aggregate(true, (ok, i) => i.ResetDefault() && ok);
    }
}
