/*
 * Shows an information dialog whose icon, title, HTML body and OK label are filled in when it is
 * built, from embedded resources and the toolbar's current language. The designer layout creates
 * the controls, so InitializeComponent must run before any of them is touched.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Windows;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;
using PellaLor.Exchange.Toolbar.Outlook.Resources.Text;

namespace PellaLor.Exchange.Toolbar.Outlook.UI
{
    [ComVisible(false)]
    public partial class FirstTimeSendReceiveInformationMessageBox : Form
    {
        public FirstTimeSendReceiveInformationMessageBox()
        {
            InitializeComponent();
            // The designer gives the picture box no image, so the icon comes from the resource
            // assembly here.
            _picInformation.Image = ResourceExtractor.LoadBitmap("PellaLor.Common.Windows.Resources.Windows.Images.informationicon.gif", global::PellaLor.Common.Windows.ResourcePathDefinitions.ResourceAssembly);
            // The language is read once, so the title, body and button all use the same language.
            int languageId = ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true).LanguageID;
            Text = AddinModuleTextResources.GetText(languageId,
                                                    AddinModuleTextResourceConstants.flSendReceiveFirstTimeTitleText);
            _lblHtmlText.Text = AddinModuleTextResources.GetText(languageId,
                                                                 AddinModuleTextResourceConstants.flSendReceiveFirstTimeBodyText);
            // Overwrites the designer's fixed "Ok" label with the localized phrase.
            _btnOk.Text = CommonPhrases.GetText(languageId, CommonPhraseConstants.ButtonLabel_OK);
        }
    }
}
