/*
 * Menu entry with a shortcut key, name, icon path and an integer Sort value, all set through the
 * constructor and freely settable. Unlike MenuItemModel it has no formatted display name, and Sort
 * is stored as given.
 */
using System.Windows.Input;
using weltator.util;

namespace weltator.view.model
{
    public class NewMenuItemModel
    {
        public NewMenuItemModel(Key shortCut, string name, int sort, string iconUrl)
        {
            ShortCut = shortCut;
            Name = name;
            Sort = sort;
            IconUrl = iconUrl;
        }
        
        public Key ShortCut
        {
            get;
            set;
        }
        
        public string Name
        {
            get;
            set;
        }
        
        public int Sort
        {
            get;
            set;
        }
        
        public string IconUrl
        {
            get;
            set;
        }
    }
}
