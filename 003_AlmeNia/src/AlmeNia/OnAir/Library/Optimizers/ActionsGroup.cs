/*
 * Registers a group item under the Actions category whose list of items comes from
 * OptVM.CategoryActions.
 */
using AlmeNia.OnAir.Library.Properties;

namespace AlmeNia.OnAir.Library.Optimizers {
    [OptimizerItem(OptCategory.Group, "Actions", true)]
    public class ActionsGroup : GroupBase {



        public ActionsGroup() {
            Title = Resources.ACTIONS;
            OptItems = OptVM.CategoryActions;
        }

    }
}
