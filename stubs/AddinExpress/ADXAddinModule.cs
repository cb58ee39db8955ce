// Stand-in for Add-in Express' add-in module (AddinExpress.MSO.ADXAddinModule; no Office host here): the base of the
// add-in's module. The host sets the host application, version and profile, raises the life-cycle events, and
// renders the module's ribbon and command-bar controls, listed from its container. SendMessage posts to the UI
// thread through a hidden control, so a modal dialog's message loop handles the messages posted while it is open.
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AddinExpress.MSO {
    public class ADXAddinModule : Component {
        private const string AddinsKey = @"Software\Microsoft\Office\Outlook\Addins\";

        private readonly Control _messageWindow;
        private IContainer _container;

        /// <summary>Create the module on the UI thread: its message window belongs to the creating thread.</summary>
        public ADXAddinModule() {
            _messageWindow = new Control();
            IntPtr handle = _messageWindow.Handle;
        }

        public string AddinName { get; set; }

        public ADXOfficeHostApp SupportedApps { get; set; }

        /// <summary>The host's application object (an Outlook._Application); set by the host.</summary>
        public object HostApplication { get; set; }

        /// <summary>The host's version, such as "16.0.0.0"; set by the host.</summary>
        public string HostVersion { get; set; }

        /// <summary>The Outlook profile the host runs; set by the host.</summary>
        public string OutlookProfileName { get; set; }

        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinStartupComplete;
        public event ADXEvents_EventHandler AddinFinalize;
        public event ADXSendMessage_EventHandler OnSendMessage;
        public event ADXRibbonBeforeCreate_EventHandler OnRibbonBeforeCreate;

        /// <summary>The container holding the module's components (its ribbon and command-bar controls).</summary>
        public virtual IContainer GetContainer() {
            if (_container == null) {
                _container = new Container();
            }
            return _container;
        }

        /// <summary>Removes the module's command bars (and so their controls) from the host.</summary>
        public virtual void UninstallControls() {
            IContainer container = GetContainer();
            foreach (IComponent component in new ArrayList(container.Components)) {
                if (component is ADXCommandBar) {
                    component.Dispose();
                }
            }
        }

        /// <summary>
        /// Posts the message to the module's thread: OnSendMessage is raised there later, from its message loop
        /// (a modal dialog's loop included). Dropped once the module is disposed.
        /// </summary>
        public void SendMessage(int message, IntPtr wParam, IntPtr lParam) {
            if (_messageWindow.IsDisposed || !_messageWindow.IsHandleCreated) {
                return;
            }
            _messageWindow.BeginInvoke(new MethodInvoker(() => {
                ADXSendMessage_EventHandler handler = OnSendMessage;
                if (handler != null) {
                    handler(this, new ADXSendMessageEventArgs(message));
                }
            }));
        }

        /// <summary>The window handle of an explorer or inspector, as the host set it; zero for anything else.</summary>
        public IntPtr GetOutlookWindowHandle(object window) {
            global::Outlook.Explorer explorer = window as global::Outlook.Explorer;
            if (explorer != null) {
                return explorer.WindowHandle;
            }
            global::Outlook.Inspector inspector = window as global::Outlook.Inspector;
            return inspector != null ? inspector.WindowHandle : IntPtr.Zero;
        }

        /// <summary>Registers the add-in with Outlook: its key under Outlook's Addins, loaded at startup.</summary>
        public static void ADXRegister(Type t) {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinsKey + ProgId(t))) {
                key.SetValue("FriendlyName", t.Name);
                key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
            }
        }

        public static void ADXUnregister(Type t) {
            Registry.CurrentUser.DeleteSubKeyTree(AddinsKey + ProgId(t), false);
        }

        private static string ProgId(Type t) {
            object[] attributes = t.GetCustomAttributes(typeof(ProgIdAttribute), false);
            return attributes.Length != 0 ? ((ProgIdAttribute)attributes[0]).Value : t.FullName;
        }

        #region Host side

        public void RaiseAddinInitialize() {
            Raise(AddinInitialize);
        }

        public void RaiseRibbonBeforeCreate(string ribbonId) {
            ADXRibbonBeforeCreate_EventHandler handler = OnRibbonBeforeCreate;
            if (handler != null) {
                handler(this, ribbonId);
            }
        }

        public void RaiseAddinStartupComplete() {
            Raise(AddinStartupComplete);
        }

        public void RaiseAddinFinalize() {
            Raise(AddinFinalize);
        }

        private void Raise(ADXEvents_EventHandler handler) {
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        protected override void Dispose(bool disposing) {
            if (disposing) {
                _messageWindow.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
