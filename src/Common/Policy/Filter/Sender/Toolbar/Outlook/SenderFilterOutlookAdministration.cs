/*
 * Edits a user's sender whitelist and blacklist, each split into e-mail addresses and domains,
 * through four sorted list boxes on an Outlook options control. Settings come in through the
 * FilterSettings setter, which fills the lists and the unblock checkbox, and go back out through
 * its getter, which rebuilds four normalized arrays from whatever the lists hold at that moment.
 * The Add, Remove, Import and Export handlers serve all four lists and pick their list by
 * comparing the sender with each control. Add and Import refuse an entry already present in the
 * opposite list of the same kind. User edits that change a list set DataChanged, and captions come
 * from text resources in the toolbar's language and are reapplied when the language changes.
 */
using System;
using System.Text;
using System.Web;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Windows.Controls;

namespace PellaLor.Common.Policy.Filter.Sender.Toolbar.Outlook
{
     /// <summary>
     ///   Outlook options plugin control for the Sender Filter module.
     /// </summary>
     /// <remarks />
     [ComVisible(false)]
     public partial class SenderFilterOutlookAdministration : MailFilterOutlookAdministration
     {
          #region Constructor

          /// <summary>
          ///   Initializes a new instance of the <see cref="SenderFilterOutlookAdministration" /> class.
          /// </summary>
          /// <remarks />
          public SenderFilterOutlookAdministration()
               : this(null)
          {
          }

          /// <summary>
          ///   Initializes a new instance of the <see cref="SenderFilterOutlookAdministration" /> class.
          /// </summary>
          /// <param name="settings"> If settings is set to <see langword="null" /> default settings are used. </param>
          /// <remarks />
          public SenderFilterOutlookAdministration(SenderFilterUserSettings settings) : base(settings)
          {
               // InitializeComponent must run first, because SetTextResources writes into the
               // controls it creates; the designer's literal English captions are then replaced by
               // resource text.
               InitializeComponent();
               SetTextResources();
          }

          #endregion

          #region Public Properties

          /// <summary>
          /// The setter copies a settings object into the four list boxes and the checkbox; the
          /// getter copies their current contents back into a settings object.
          /// </summary>
          public override IMailFilterUserSettingsOutlookToolbar FilterSettings
          {
               get
               {
                    // The settings object already held by the base class is reused, so fields this
                    // control does not edit keep their values; when the base holds none or holds
                    // another type, a fresh SenderFilterUserSettings is filled instead.
                    SenderFilterUserSettings configuration = base.FilterSettings as SenderFilterUserSettings;
                    if (configuration == null)
                    {
                         configuration = new SenderFilterUserSettings();
                    }

                    // One list serves all four arrays; ToArray copies its contents, so clearing it
                    // between lists leaves the arrays already assigned unchanged.
                    List<string> addressList = new List<string>();

                    foreach (string address in _lstWhitelistEmails.Items)
                    {
                         addressList.Add(address.Trim().ToLowerInvariant());
                    }

                    configuration.UserWhiteListEmails = addressList.ToArray();

                    addressList.Clear();

                    foreach (string domain in _lstWhitelistDomains.Items)
                    {
                         addressList.Add(domain.Trim().ToLowerInvariant());
                    }

                    configuration.UserWhiteListDomains = addressList.ToArray();

                    addressList.Clear();

                    foreach (string address in _lstBlacklistEmails.Items)
                    {
                         addressList.Add(address.Trim().ToLowerInvariant());
                    }

                    configuration.UserBlackListEmails = addressList.ToArray();

                    addressList.Clear();

                    foreach (string domain in _lstBlacklistDomains.Items)
                    {
                         addressList.Add(domain.Trim().ToLowerInvariant());
                    }

                    configuration.UserBlackListDomains = addressList.ToArray();

                    configuration.WhitelistEmailAddressOnUnblock = _chkWhitelistEmailAddressOnUnblock.Checked;

                    return configuration;
               }
               set
               {
                    // A value that is not a SenderFilterUserSettings, including null, is ignored
                    // and leaves the base settings and all lists as they were.
                    SenderFilterUserSettings settings = value as SenderFilterUserSettings;
                    if (settings != null)
                    {
                         base.FilterSettings = settings;

                         // Entries are appended as given, with no trimming, lower-casing or check
                         // against the opposite list, onto what the list boxes already hold; each
                         // of the four arrays must be non-null, since foreach over a null array
                         // throws.
                         foreach (string address in settings.UserWhiteListEmails)
                         {
                              _lstWhitelistEmails.Items.Add(address);
                         }

                         foreach (string domain in settings.UserWhiteListDomains)
                         {
                              _lstWhitelistDomains.Items.Add(domain);
                         }

                         foreach (string address in settings.UserBlackListEmails)
                         {
                              _lstBlacklistEmails.Items.Add(address);
                         }

                         foreach (string domain in settings.UserBlackListDomains)
                         {
                              _lstBlacklistDomains.Items.Add(domain);
                         }

                         _chkWhitelistEmailAddressOnUnblock.Checked = settings.WhitelistEmailAddressOnUnblock;
                    }
               }
          }

          #endregion

          #region Protected Methods

          /// <summary>
          /// Layout is held back while the base class and every caption switch to the new language,
          /// then Refresh repaints the control with the new texts before layout resumes.
          /// </summary>
          protected override void OnLanguageIDChanged(int newLanguageID)
          {
               SuspendLayout();

               base.OnLanguageIDChanged(newLanguageID);

               SetTextResources(newLanguageID);

               Refresh();

               ResumeLayout();
          }

          #endregion

          #region Private Methods

          /// <summary>
          /// Uses the toolbar's current language; this overload is the one the constructor calls.
          /// </summary>
          private void SetTextResources()
          {
               SetTextResources(ToolbarEnvironment.LanguageID);
          }

          /// <summary>
          /// Replaces every tab title, label, group title, button text and the help page with text
          /// for languageID, taken from SenderFilterTextResource or CommonPhrases.
          /// </summary>
          private void SetTextResources(int languageID)
          {
               _tabPageWhitelist.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextId.Whitelist);
               _tabPageBlacklist.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextId.Blacklist);
               _tabPageHelp.Text = CommonPhrases.GetText(languageID, CommonPhraseID.Help);

               _lblWhitelistNewEmailAddresstoAdd.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextId.NewEmailAddresstoAdd);
               _lblWhitelistNewDomainToAdd.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextId.NewDomainToAdd);

               _lblBlacklistNewEmailAddressToAdd.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextId.NewEmailAddresstoAdd);
               _lblBlacklistNewDomainToAdd.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextId.NewDomainToAdd);

               // Group titles join the list name and the entry kind with " :: ", the same pattern
               // as the designer default "Whitelist :: E-mail Addresses".
               _grpWhitelistEmails.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextId.Whitelist) + " :: " + SenderFilterTextResource.GetText(languageID, SenderFilterTextId.EmailAddresses);
               _grpWhitelistDomains.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextId.Whitelist) + " :: " + SenderFilterTextResource.GetText(languageID, SenderFilterTextId.Domains);

               _btnWhitelistEmailAdd.Text = CommonPhrases.GetText(languageID, CommonPhraseID.Add);
               _btnWhitelistDomainAdd.Text = CommonPhrases.GetText(languageID, CommonPhraseID.Add);
               _btnWhitelistEmailsRemove.Text = CommonPhrases.GetText(languageID, CommonPhraseID.Remove);
               _btnWhitelistDomainsRemove.Text = CommonPhrases.GetText(languageID, CommonPhraseID.Remove);

               _chkWhitelistEmailAddressOnUnblock.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextId.WhitelistEmailAddressOnUnblock);

               _grpBlacklistEmails.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextId.Blacklist) + " :: " + SenderFilterTextResource.GetText(languageID, SenderFilterTextId.EmailAddresses);
               _grpBlacklistDomains.Text = SenderFilterTextResource.GetText(languageID, SenderFilterTextId.Blacklist) + " :: " + SenderFilterTextResource.GetText(languageID, SenderFilterTextId.Domains);

               _btnBlacklistEmailAdd.Text = CommonPhrases.GetText(languageID, CommonPhraseID.Add);
               _btnBlacklistDomainAdd.Text = CommonPhrases.GetText(languageID, CommonPhraseID.Add);
               _btnBlacklistEmailsRemove.Text = CommonPhrases.GetText(languageID, CommonPhraseID.Remove);
               _btnBlacklistDomainsRemove.Text = CommonPhrases.GetText(languageID, CommonPhraseID.Remove);

               // The help text is HTML for the HtmlLabel: the module's full name in bold, two line
               // breaks, then the module description; ModuleFullName reads
               // ToolbarEnvironment.LanguageID rather than the languageID passed in.
               _lblHelpDescription.Text = String.Format(
                    "<b>{0}</b><br/><br/>{1}",
                    ModuleFullName,
                    SenderFilterTextResource.GetText(languageID, SenderFilterTextId.ModuleDescription)
               );
          }

          #endregion

          #region Public Properties

          /// <summary>
          /// Both properties look their text up on every read using the toolbar's current language,
          /// so they follow a language change with nothing cached.
          /// </summary>
          public override string ModuleFullName
          {
               get
               {
                    return SenderFilterTextResource.GetText(ToolbarEnvironment.LanguageID, SenderFilterTextId.SenderFilter);
               }
          }

          public override string ModuleDescription
          {
               get
               {
                    return SenderFilterTextResource.GetText(ToolbarEnvironment.LanguageID, SenderFilterTextId.SenderFilteringModuleForOutlookToolbarPlugin);
               }
          }

          /// <summary>
          /// Matches the 500 by 460 size the designer gives both the control and its tab control.
          /// </summary>
          public override Size OutlookAdministrationPreferredSize
          {
               get
               {
                    return new Size(500, 460);
               }
          }

          #endregion

          #region Utils

          /// <summary>
          /// Linear scan of the list box using Functions.StringCompareIgnoreCase for each item; an
          /// empty list returns false, and every item must be a string because the foreach casts
          /// it.
          /// </summary>
          private static bool AddressExistsInListBox(string address, ListBox lstBox)
          {
               foreach (string item in lstBox.Items)
               {
                    if (Functions.StringCompareIgnoreCase(address, item))
                    {
                         return true;
                    }
               }

               return false;
          }

          #endregion

          #region Event Handlers

          /// <summary>
          /// Handles all four Add buttons: the sender picks the text box, the target list, the
          /// opposite list of the same kind, the messages and the validator,
          /// MailStrategy.ValidateEmail or ValidateDomain. OnTextBoxKeyDown also calls it, passing
          /// the matching button as sender.
          /// </summary>
          private void OnAddItemButtonClicked(object sender, EventArgs e)
          {
               TextBox textBox = null;
               ListBox currentListBox = null;
               ListBox counterpartListBox = null;

               string validationFailConfirmation = null;
               string duplicateMessage = null;
               string title = null;

               Predicate<string> fnCheckAddress = null;

               if (sender == _btnWhitelistEmailAdd)
               {
                    textBox = _txtWhitelistEmail;
                    currentListBox = _lstWhitelistEmails;
                    counterpartListBox = _lstBlacklistEmails;
                    duplicateMessage = SenderFilterTextResource.GetText(ToolbarEnvironment.LanguageID, SenderFilterTextId.WhitelistEmailFailDuplicate);
                    validationFailConfirmation = SenderFilterTextResource.GetText(ToolbarEnvironment.LanguageID, SenderFilterTextId.WhitelistEmailConfirmation);
                    title = SenderFilterTextResource.GetText(ToolbarEnvironment.LanguageID, SenderFilterTextId.WhitelistEmailValidationErrorTitle);
                    fnCheckAddress = MailStrategy.ValidateEmail;
               }
               else if (sender == _btnWhitelistDomainAdd)
               {
                    textBox = _txtWhitelistDomain;
                    currentListBox = _lstWhitelistDomains;
                    counterpartListBox = _lstBlacklistDomains;
                    duplicateMessage = SenderFilterTextResource.GetText(ToolbarEnvironment.LanguageID, SenderFilterTextId.WhitelistDomainFailDuplicate);
                    validationFailConfirmation = SenderFilterTextResource.GetText(ToolbarEnvironment.LanguageID, SenderFilterTextId.WhitelistDomainConfirmation);
                    title = SenderFilterTextResource.GetText(ToolbarEnvironment.LanguageID, SenderFilterTextId.WhitelistDomainValidationErrorTitle);
                    fnCheckAddress = MailStrategy.ValidateDomain;
               }
               else if (sender == _btnBlacklistEmailAdd)
               {
                    textBox = _txtBlacklistEmail;
                    currentListBox = _lstBlacklistEmails;
                    counterpartListBox = _lstWhitelistEmails;
                    duplicateMessage = SenderFilterTextResource.GetText(ToolbarEnvironment.LanguageID, SenderFilterTextId.BlacklistEmailFailDuplicate);
                    validationFailConfirmation = SenderFilterTextResource.GetText(ToolbarEnvironment.LanguageID, SenderFilterTextId.WhitelistEmailConfirmation);
                    title = SenderFilterTextResource.GetText(ToolbarEnvironment.LanguageID, SenderFilterTextId.WhitelistEmailValidationErrorTitle);
                    fnCheckAddress = MailStrategy.ValidateEmail;
               }
               else if (sender == _btnBlacklistDomainAdd)
               {
                    textBox = _txtBlacklistDomain;
                    currentListBox = _lstBlacklistDomains;
                    counterpartListBox = _lstWhitelistDomains;
                    duplicateMessage = SenderFilterTextResource.GetText(ToolbarEnvironment.LanguageID, SenderFilterTextId.BlacklistDomainFailDuplicate);
                    validationFailConfirmation = SenderFilterTextResource.GetText(ToolbarEnvironment.LanguageID, SenderFilterTextId.WhitelistDomainConfirmation);
                    title = SenderFilterTextResource.GetText(ToolbarEnvironment.LanguageID, SenderFilterTextId.WhitelistDomainValidationErrorTitle);
                    fnCheckAddress = MailStrategy.ValidateDomain;
               }

               // A sender that matches no Add button leaves textBox null, and the handler then
               // does nothing.
               if (textBox != null)
               {
                    string address = textBox.Text.Trim().ToLowerInvariant();

                    if (!String.IsNullOrEmpty(address))
                    {
                         // Check if the address exist twice in Whitelist and Blacklist, too

                         bool isInputValid = !AddressExistsInListBox(address, counterpartListBox);

                         // An entry already in the opposite list is refused outright with an error
                         // box, before validation runs, and the typed text stays in the box so it
                         // can be corrected.
                         if (!isInputValid)
                         {
                              MessageBox.Show(
                                   this,
                                   duplicateMessage,
                                   title,
                                   MessageBoxButtons.OK,
                                   MessageBoxIcon.Error
                              );

                              return;
                         }

                         // A value the validator rejects is not refused: the user gets a Yes/No
                         // warning, and Yes accepts the value exactly as typed.
                         isInputValid = fnCheckAddress(address);

                         if (!isInputValid)
                         {
                              isInputValid = DialogResult.Yes ==
                                             MessageBox.Show(
                                                  this,
                                                  validationFailConfirmation,
                                                  title,
                                                  MessageBoxButtons.YesNo,
                                                  MessageBoxIcon.Warning
                                             );
                         }

                         // Once accepted, the text box is cleared even if the entry then proves to
                         // be a duplicate, in which case nothing is added and DataChanged is not
                         // set.
                         if (isInputValid)
                         {
                              textBox.Text = String.Empty;

                              // This duplicate check against the target list uses string.Equals,
                              // an exact and case-sensitive match against the lower-cased input.
                              foreach (string item in currentListBox.Items)
                              {
                                   if (item.Equals(address))
                                   {
                                        isInputValid = false;
                                        break;
                                   }
                              }

                              if (isInputValid)
                              {
                                   currentListBox.Items.Add(address);

                                   DataChanged = true;
                              }
                         }
                    }
               }
          }

          /// <summary>
          /// Handles the four Remove buttons; with no selection, or an unknown sender, nothing
          /// changes and DataChanged keeps its value.
          /// </summary>
          private void OnRemoveItemsButtonClicked(object sender, EventArgs e)
          {
               ListBox currentListBox = null;

               if (sender == _btnWhitelistEmailsRemove)
               {
                    currentListBox = _lstWhitelistEmails;
               }
               else if (sender == _btnWhitelistDomainsRemove)
               {
                    currentListBox = _lstWhitelistDomains;
               }
               else if (sender == _btnBlacklistEmailsRemove)
               {
                    currentListBox = _lstBlacklistEmails;
               }
               else if (sender == _btnBlacklistDomainsRemove)
               {
                    currentListBox = _lstBlacklistDomains;
               }

               if (currentListBox != null && currentListBox.SelectedItems.Count > 0)
               {
                    // Selected items are copied first because removing from Items while
                    // enumerating SelectedItems would change the collection being walked;
                    // Items.Remove then drops the first entry equal to each copied string.
                    List<string> removeItems = new List<string>();

                    foreach (string item in currentListBox.SelectedItems)
                    {
                         removeItems.Add(item);
                    }

                    foreach (string item in removeItems)
                    {
                         currentListBox.Items.Remove(item);
                    }

                    DataChanged = true;
               }
          }

          /// <summary>
          /// Handles the four Export links: the sender picks the list and the file name suggested
          /// in the save dialog.
          /// </summary>
          private void OnExportLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
          {
               string filename = null;
               ListBox currentListBox = null;

               if (sender == _lnkWhitelistEmailsExport)
               {
                    currentListBox = _lstWhitelistEmails;
                    filename = "SenderFilter_Email_Whitelist.txt";
               }

               else if (sender == _lnkWhitelistDomainsExport)
               {
                    currentListBox = _lstWhitelistDomains;
                    filename = "SenderFilter_Domain_Whitelist.txt";
               }
               else if (sender == _lnkBlacklistEmailsExport)
               {
                    currentListBox = _lstBlacklistEmails;
                    filename = "SenderFilter_Email_Blacklist.txt";
               }
               else if (sender == _lnkBlacklistDomainsExport)
               {
                    currentListBox = _lstBlacklistDomains;
                    filename = "SenderFilter_Domain_Blacklist.txt";
               }

               if (currentListBox != null)
               {
                    StringBuilder text = new StringBuilder(1024);

                    foreach (string item in currentListBox.Items)
                    {
                         if (text.Length > 0)
                         {
                              text.Append(';');
                         }

                         text.Append(HttpUtility.HtmlDecode(item));
                    }

                    // An empty list shows no dialog and writes no file, and cancelling the dialog
                    // writes nothing; the text is saved as UTF-8 through FileHelper.FileSave.
                    if (text.Length > 0)
                    {
                         _dlgSaveFile.FileName = filename;

                         if (DialogResult.OK == _dlgSaveFile.ShowDialog(this))
                         {
                              FileHelper.FileSave(_dlgSaveFile.FileName, text.ToString(), false, Encoding.UTF8);
                         }
                    }
               }
          }

          /// <summary>
          /// Handles the four Import links; the sender picks the target list, the opposite list and
          /// the validator, as in the Add handler.
          /// </summary>
          private void OnImportLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
          {
               ListBox currentListBox = null;
               ListBox counterpartListBox = null;

               Predicate<string> fnCheckAddress = null;

               if (sender == _lnkWhitelistEmailsImport)
               {
                    currentListBox = _lstWhitelistEmails;
                    counterpartListBox = _lstBlacklistEmails;
                    fnCheckAddress = MailStrategy.ValidateEmail;
               }
               else if (sender == _lnkWhitelistDomainsImport)
               {
                    currentListBox = _lstWhitelistDomains;
                    counterpartListBox = _lstBlacklistDomains;
                    fnCheckAddress = MailStrategy.ValidateDomain;
               }
               else if (sender == _lnkBlacklistEmailsImport)
               {
                    currentListBox = _lstBlacklistEmails;
                    counterpartListBox = _lstWhitelistEmails;
                    fnCheckAddress = MailStrategy.ValidateEmail;
               }
               else if (sender == _lnkBlacklistDomainsImport)
               {
                    currentListBox = _lstBlacklistDomains;
                    counterpartListBox = _lstWhitelistDomains;
                    fnCheckAddress = MailStrategy.ValidateDomain;
               }

               string text;

               // The open dialog appears only for a known sender, and parsing runs only when the
               // user confirms and FileHelper.FileLoad reports success, which also fills text.
               if (currentListBox != null &&
                    DialogResult.OK == _dlgOpenFile.ShowDialog(this) &&
                    FileHelper.FileLoad(_dlgOpenFile.FileName, out text, false, Encoding.UTF8)
               )
               {
                    List<string> addressList = new List<string>();

                    // startPos marks the start of the current token and currentPos the character
                    // being examined; tokens are split on ';', ',', CR and LF.
                    int startPos = 0;
                    int currentPos = startPos;
                    int textLength = text.Length;

                    // An empty file gives textLength 0, so the loop never runs; otherwise it ends
                    // through the break below once currentPos reaches the end.
                    while (textLength > 0)
                    {
                         char currentChar = text[currentPos];

                         if (currentChar == ';' ||
                              currentChar == ',' ||
                              currentChar == '\r' ||
                              currentChar == '\n')
                         {
                              // Equal positions mean an empty token, as between two separators in
                              // a row or a separator at the very start, so nothing is added.
                              if (startPos != currentPos)
                              {
                                   addressList.Add(text.Substring(startPos, currentPos - startPos).Trim().ToLowerInvariant());

                                   startPos = currentPos = currentPos + 1;
                              }
                              else
                              {
                                   startPos = currentPos = currentPos + 1;
                              }
                         }
                         else
                         {
                              // Reaching the end inside a token adds the remainder; a text ending
                              // in a separator has already added its last token there, e.g. "a;"
                              // adds "a" and stops at 2.
                              if (++currentPos == textLength)
                              {
                                   addressList.Add(text.Substring(startPos).Trim().ToLowerInvariant());
                              }
                         }

                         if (currentPos == textLength)
                         {
                              break;
                         }
                    }

                    if (addressList.Count > 0)
                    {
                         bool hasUpdatedList = false;

                         foreach (string address in addressList)
                         {
                              // A token is kept only if it is non-empty after trimming, passes the
                              // validator with no prompt, and is absent from both the opposite
                              // list and the target; entries added earlier in this loop are
                              // already in the target, so repeats within one file are added once.
                              if (!String.IsNullOrEmpty(address) &&
                                   fnCheckAddress(address) &&
                                   !AddressExistsInListBox(address, counterpartListBox) &&
                                   !AddressExistsInListBox(address, currentListBox)
                                   )
                              {
                                   hasUpdatedList = true;

                                   currentListBox.Items.Add(address);
                              }
                         }

                         // The list counts as changed only if at least one entry was actually
                         // added; an import that adds nothing keeps earlier changes marked.
                         DataChanged |= hasUpdatedList;
                    }
               }
          }

          /// <summary>
          /// Enter in any of the four text boxes runs the matching Add path; setting Handled marks
          /// the key as dealt with by this handler.
          /// </summary>
          private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
          {
               if (e.KeyCode == Keys.Return)
               {
                    e.Handled = true;

                    if (sender == _txtWhitelistEmail)
                    {
                         OnAddItemButtonClicked(_btnWhitelistEmailAdd, EventArgs.Empty);
                    }
                    else if (sender == _txtWhitelistDomain)
                    {
                         OnAddItemButtonClicked(_btnWhitelistDomainAdd, EventArgs.Empty);
                    }
                    else if (sender == _txtBlacklistEmail)
                    {
                         OnAddItemButtonClicked(_btnBlacklistEmailAdd, EventArgs.Empty);
                    }
                    else if (sender == _txtBlacklistDomain)
                    {
                         OnAddItemButtonClicked(_btnBlacklistDomainAdd, EventArgs.Empty);
                    }
               }
          }

          #endregion
     }
}
