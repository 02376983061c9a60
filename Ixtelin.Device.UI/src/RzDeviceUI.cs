using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.Model;
using Ixtelin.Synapse3.Configurator;
using Ixtelin.Synapse3.Configurator.Plugins;
using Ixtelin.Synapse3.Logging;
using Ixtelin.Synapse3;
using System.Windows.Threading;

namespace Ixtelin.Device.UI
{
    public class RzDeviceUI : PluginBase
    {
        #region Local Variables

        private MainControl _Panel;

        #endregion

        #region Public Methods

        /// <summary>
        /// Default Constructor
        /// </summary>
        public RzDeviceUI()
            : base()
        {
            // The panel is built once per plugin instance and reused by every GetUiContent call.
            _Panel = new MainControl();
        }

        /// <summary>
        /// Returns the plugin's panel after handing it the plugin model.
        /// </summary>
        /// <returns>The panel control</returns>
        public override UserControl GetUiContent()
        {
            // The plugin model is handed over on each request, so the panel sees the current model
            // before the history code reads its Name.
            _Panel.PluginModelObject = GetSetPluginModel;
            return _Panel;
        }

        /// <summary>
        /// Plug-in logic start point called after plugin has started and been registered with the infrastructure. 
        /// Plug-in settup should occur here that is dependent on the infrastructure (can't be done in Initialize())
        /// </summary>
        public override void OnPluginStart()
        {
            base.OnPluginStart();
            // InitializePlugin creates the view model and starts the background load. It must run
            // before the panel's tab switches or unloads, because those use the view model.
            _Panel.InitializePlugin();
        }

        /// <summary>
        /// Function that the configurator will call when plugin is to be shutdown
        /// </summary>
        public override void OnPluginStop()
        {
            // After stop, the panel is null, and GetDispatcher and GetUiContent throw
            // NullReferenceException. The panel's polling is not stopped here.
            _Panel = null;
            base.OnPluginStop();
        }

        /// <summary>
        /// Returns the dispatcher of the panel.
        /// </summary>
        /// <returns></returns>
        public System.Windows.Threading.Dispatcher GetDispatcher()
        {
            return _Panel.Dispatcher;
        }

        /// <summary>
        /// OnPluginStateChanged
        /// </summary>
        /// <param name="isMaximized"></param>
        /// <param name="objtab"></param>
        public override void OnPluginStateChanged(bool isMaximized, TabControl objtab)
        {
            base.OnPluginStateChanged(isMaximized, objtab);
        }
        #endregion
    }
}
