/*
 * Holds the lines shown in a permissions pane: either a heading followed by permission strings, or
 * one translated not-available line. Each setter clears and refills the same observable
 * collection, then raises a change notification.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;

using Alvovio.Diag.Ui.Net4;

using Alvovio.Diag.Framework;
using Alvovio.Help;
using TranslationContext = Alvovio.Diag.Framework.TranslationContext;

namespace Alvovio.Diag.Ui.Net4
{
    public class PermissionsPaneViewModel : SdViewModel
    {
        public PermissionsPaneViewModel()
        {
            // Starts with the single not-available line until a setter runs.
            PermissionData = new ObservableCollection<string>();
            PermissionData.Add("PermissionsNotAvailable_LT".Translate());
        }
        public ObservableCollection<string> PermissionData { get; private set; }

        public void SetForObject(FileRegItemModel item)
        {
            PermissionData.Clear();
            
            if (item != null)
            {
                PermissionData.Add("PermissionsFor_LT".Format(item.FullPath).Translate());
                item.GetPermissions(PermissionData);
            }

            // A count of 1 or less means no permission line was added. For a null item the count
            // is 0, and for an item with no permissions only the heading remains, so the count is
            // 1; either way the result is the not-available line.
            if (PermissionData.Count <= 1)
            {
                // This replacement is translated under the permissions translation context, unlike
                // the other Translate calls in this class.
                using (App.Current.OpenDbLang(TranslationContext.PermName))
                {
                    PermissionData.Clear();
                    PermissionData.Add("PermissionsNotAvailable_LT".Translate());
                }
            }

            OnPropertyChanged("PermissionData");
        }

        public void SetWarnMultipleSelection()
        {
            PermissionData.Clear();
            PermissionData.Add("PermissionsNotAvailableMulti_LT".Translate());
            OnPropertyChanged("PermissionData");
        }

        public void SetPermissionsData(string ItemPath, ObservableCollection<string> Permissions)
        {
            PermissionData.Clear();
            // A null or empty path, or a null or empty list, gives the single not-available line.
            // Otherwise the heading comes first, then each string in order, so three permissions
            // give four lines.
            if (String.IsNullOrEmpty(ItemPath) || Permissions == null || Permissions.Count < 1)
            {
                PermissionData.Add("PermissionsNotAvailable_LT".Translate());
            }
            else
            {
                PermissionData.Add("PermissionsFor_LT".Format(ItemPath).Translate());
                foreach (string s in Permissions)
                {
                    PermissionData.Add(s);
                }
            }
            OnPropertyChanged("PermissionData");
        }
    }
}
