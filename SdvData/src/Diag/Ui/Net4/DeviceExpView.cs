/*
 * A tab view for an explorer model. LoadData only initializes the model, and OnCreateUI builds a
 * DeviceExp control and initializes it with the same model.
 */
using System.Windows;

namespace Alvovio.Diag.Ui.Net4
{
    public class DeviceExpView : SdvTabView
    {
        ExpModelBase _Model;

        public DeviceExpView(ExpModelBase model)
            : base(model.ViewerTreeItem)
        {
            _Model = model;
        }

        public override void LoadData(bool useStreaming = false)
        {
            _Model.Initialize();
        }

        protected override FrameworkElement OnCreateUI()
        {
            DeviceExp view = new DeviceExp();
            view.Initialize(_Model);
            return view;
        }
    }
}
