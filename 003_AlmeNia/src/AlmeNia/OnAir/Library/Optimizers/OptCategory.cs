using AlmeNia.OnAir.Library.Optimizers.Actions;
using AlmeNia.OnAir.Library.Optimizers.Apps;
using AlmeNia.OnAir.Library.Optimizers.Clocks;
using AlmeNia.OnAir.Library.Optimizers.Group;
using AlmeNia.OnAir.Library.Optimizers.Services;

namespace AlmeNia.OnAir.Library.Optimizers
{
    public enum OptCategory
    {
        Actions,
        Apps,
        Services,
        SystemClocks,
        Group,
        Main
    }
}
