/*
 * Menu entry holding a shortcut key, a display name and an icon path. UIName shows the name
 * followed by the key in parentheses, so Name "Open" with Key.O gives "Open(O)".
 */
using System.Windows.Input;
using weltator.util;

namespace weltator.view.model
{
    public class MenuItemModel
    {
        public MenuItemModel(Key shortCut, string name, string iconUrl)
        {
            ShortCut = shortCut;
            IconUrl = iconUrl;
            Name = name;
        }
        public Key ShortCut
        {
            get;
            set;
        }
        
        public string IconUrl
        {
            get;
            set;
        }
        
        public string Name
        {
            get;
            set;
        }

        public string UIName
        {
            get => string.Format("{0}({1})", this.Name, ShortCut);
        }
    }
}
