
/*
 * Six categories, Actions through Main, numbered implicitly from 0 to 5.
 */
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
