/*
 * iOS variant of the tablet main menu view. Its constructor hands the element factory and the
 * owning book menu manager to the base class, and left-page setup is left entirely to the base
 * implementation.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View.Menu.Main.Tablets;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Main.IOS
{
    class IosMainMenuView : TabletsMainMenuView
    {
        protected LabelButton _restoreCompletedTransactions = null;

        public IosMainMenuView(GuiElementFactory guiElementFactory, BookMenuViewManager owner)
            : base(guiElementFactory, owner)
        {
        }

        protected override void InitPageLeft(Page page)
        {
            base.InitPageLeft(page);
        }
    }
}
