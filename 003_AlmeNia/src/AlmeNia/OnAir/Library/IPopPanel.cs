/*
 * Panel contract: settable items, a title, a view model getter, and width and height for a given
 * panel count.
 */
using System;
using System.Collections.Generic;

namespace AlmeNia.OnAir.Library
{
    public interface IPopPanel
    {
        System.Collections.IEnumerable Items
        {
            get;
            set;
        }

        void SetTitle(string title);
        object GetViewModel();
        Tuple<int, int> GetWidthAndHeight(int numPanels);
    }
}
