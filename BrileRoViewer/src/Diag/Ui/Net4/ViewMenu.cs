/*
 * Builds the View menu from two collections that DynamicMenus.View publishes: SxS compare items
 * first, then view-specific items. Both are joined in one CompositeCollection, which Children
 * returns. The menu's IsEnabled follows the same source's HasItems.
 */
using System.Windows;
using System.Collections;
using System.Windows.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    class ViewMenu : SdMenuItem
    {
        public ViewMenu()
        {
            Name = "View_LT";
            PopulateCompositeCollection();
            // OneWay binding: the menu only reads HasItems, so it greys out whenever the source
            // reports no items.
            BindingOperations.SetBinding(
                this,
                SdMenuItem.IsEnabledProperty,
                CreateBinding("HasItems")
            );
        }

        CompositeCollection _Children = new CompositeCollection();

        public override IList Children
        {
            get { return _Children; }
        }


        /// <summary>
        /// Every binding uses the same DynamicMenus.View object as its source, so the enabled state
        /// and both item lists follow the same object.
        /// </summary>
        Binding CreateBinding(
            string property
        )
        {
            return new Binding(property)
            {
                Source = DynamicMenus.View,
                Mode = BindingMode.OneWay,
            };
        }

        /// <summary>
        /// The order in which the containers are added sets the order of the items in the menu.
        /// </summary>
        void PopulateCompositeCollection()
        {
            //	SxS Compare
            var sxs = new ObservableCollectionContainer();
            BindingOperations.SetBinding(
                sxs,
                CollectionContainer.CollectionProperty,
                CreateBinding("SxSCompareItems")
            );
            _Children.Add(sxs);

            //	View specific
            var specific = new ObservableCollectionContainer();
            BindingOperations.SetBinding(
                specific,
                CollectionContainer.CollectionProperty,
                CreateBinding("ViewSpecificItems")
            );
            _Children.Add(specific);
        }

    }
}
