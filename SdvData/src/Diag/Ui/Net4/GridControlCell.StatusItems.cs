/*
 * Defines two kinds of status bar entry. StatusBarItem is a DependencyObject whose Title and Value
 * are dependency properties, so they can be binding targets; GridControlVM binds its counts to
 * them. StatusItem is a change-notifying pair of strings keyed by a private name. Its Title is
 * filled only by SetTranslation, which looks that name up in DbLang for a language. Its Value is
 * set directly or through the static SetValue helpers, which find the item in a collection by that
 * name.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Title and Value are dependency properties rather than plain properties so that
    /// BindingOperations.SetBinding can target them.
    /// </summary>
    public class StatusBarItem : DependencyObject
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string),
            typeof(StatusBarItem));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(Object),
            typeof(StatusBarItem));
        
        public string Title
        {
            get
            {
                return GetValue(TitleProperty) as string;
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }
        
        public Object Value
        {
            get
            {
                return GetValue(ValueProperty) as Object;
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }
    }
    
    public class StatusItem : UiPropertyChange
    {
        private string _Title;
        private string _Value;
        
        public string Title 
        {
            get
            {
                return _Title;
            }
            private set
            {
                _Title = value;
                OnPropertyChanged("Title");
            }
        }
        
        /// <summary>
        /// Key used both for the lookup in SetValue and as the text id passed to DbLang in
        /// SetTranslation.
        /// </summary>
        private string _IsoName { get; set; }
        
        public string Value 
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
                OnPropertyChanged("Value");
            }
        }
        
        public StatusItem(string isoTitle)
        {
            _IsoName = isoTitle;
        }
        
        /// <summary>
        /// An enum value is keyed by its ToString() name, so both SetValue overloads match the same
        /// item.
        /// </summary>
        public StatusItem(Enum isoTitle)
            : this(isoTitle.ToString())
        {
        }
        
        public static void SetValue(ObservableCollection<StatusItem> statusItemList, Enum isoTitle, string value)
        {
            SetValue(statusItemList, isoTitle.ToString(), value);
        }
        
        /// <summary>
        /// Only the first item whose key matches is updated, and the loop stops there. Later items
        /// with the same key keep their values, and an unmatched key changes nothing.
        /// </summary>
        public static void SetValue(ObservableCollection<StatusItem> statusItemList, string isoTitle, string value)
        {
            foreach (var iter in statusItemList)
            {
                if (iter._IsoName.Equals(isoTitle))
                {
                    iter.Value = value;
                    break;
                }
            }
        }
        
        /// <summary>
        /// Title has a private setter, so this is the only way it gets text; until it is called,
        /// Title stays null.
        /// </summary>
        public void SetTranslation(string isoLang, DbLang dbLang)
        {
            Title = dbLang.Text(_IsoName, isoLang);
        }
    }
}
