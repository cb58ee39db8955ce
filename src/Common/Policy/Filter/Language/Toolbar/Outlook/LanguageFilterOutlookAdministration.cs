/*
 * Settings page for the language filter in the Outlook toolbar. The configuration tab has two
 * radio buttons that choose the filter mode and a panel with one UICheckboxFlag per supported
 * language; a second tab shows help. Settings come in through the constructor or the
 * FilterSettings setter, both of which rebuild the checkboxes via InitializeSettings. The
 * FilterSettings getter reads the controls back into a new settings object. User clicks set
 * DataChanged, and a language switch retranslates every text on the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PellaLor.Common.IO;
using PellaLor.Common.Policy.Filter.Language;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Windows;
using Text = PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.Language.Toolbar.Outlook
{
  using System.Windows.Forms;

  using CommonPhrases = PellaLor.Common.Resources.Text.CommonPhrases;
  using MessageBox = PellaLor.Common.Windows.MessageBoxTranslated;

  [ComVisible(false)]
  public class LanguageFilterOutlookAdministration : PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls.MailFilterOutlookAdministration
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.TabControl _tabControl;
    private System.Windows.Forms.TabPage _tabPageConfiguration;
    private System.Windows.Forms.TabPage _tabPageHelp;
    private PellaLor.Common.Windows.Controls.HtmlLabel _lblHelpDescription;
    private System.Windows.Forms.Panel _pnlRadioButtons;
    private System.Windows.Forms.RadioButton _rdbDontReceive;
    private System.Windows.Forms.RadioButton _rdbOnlyReceive;
    /// <summary>
    /// Holds one UICheckboxFlag per supported language and is rebuilt by InitializeSettings.
    /// </summary>
    private PellaLor.Common.Windows.Controls.DataRepeaterPanel _pnlFlags;

    public LanguageFilterOutlookAdministration()
      : this(null)
    {
    }

    public LanguageFilterOutlookAdministration(LanguageFilterUserSettings settings)
      : base(settings)
    {
      // Must run first, because SetTextResources and InitializeSettings write to the controls
      // created here.
      InitializeComponent();
    
      SetTextResources();
      InitializeSettings(settings);
    }

    private void InitializeSettings(LanguageFilterUserSettings settings)
    {
      // Defaults to the don't-receive mode, which stays in place when settings is null.
      _rdbOnlyReceive.Checked = false;
      _rdbDontReceive.Checked = true;

      // Only initialize data if settings is initialized
      if (settings != null && _pnlFlags != null)
      {
        // Existing checkboxes are disposed before Clear, because ControlCollection.Clear only
        // detaches them.
        foreach (Control c in _pnlFlags.Controls)
        {
          c.Dispose();
        }
        _pnlFlags.Controls.Clear();

        #region Add support for flags based on language settings:

        UICheckboxFlag c_add;
        foreach (int i in settings.SupportedLanguages)
        {
          c_add = new UICheckboxFlag(this);
          c_add.LCID = Convert.ToUInt32(i);
          // Array.BinarySearch expects LanguageIDs sorted ascending. For example, with {1030,
          // 1033} and i = 1033 it returns 1, so the box is checked.
          c_add.Checked = Array.BinarySearch(settings.LanguageIDs, Convert.ToUInt32(i)) > -1;
          _pnlFlags.Controls.Add(c_add);
        }

        #endregion Add support for flags based on language settings

        // FilterState 0 selects only-receive and 1 selects don't-receive. Any other value leaves
        // both buttons unchecked, which the getter then reports as 1.
        _rdbOnlyReceive.Checked = settings.FilterState == 0;
        _rdbDontReceive.Checked = settings.FilterState == 1;
      }
    }

    #region Public Properties:

    /// <summary>
    /// The getter builds a new settings object from the controls each time. Only FilterState and
    /// LanguageIDs come from the page; SupportedLanguages is kept from the settings given.
    /// </summary>
    public override PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.IMailFilterUserSettingsOutlookToolbar FilterSettings
    {
      get
      {
        LanguageFilterUserSettings returnValue = new LanguageFilterUserSettings();
        if (base.FilterSettings is LanguageFilterUserSettings settings)
          returnValue.SupportedLanguages = settings.SupportedLanguages;

        // Starts at 1 so that a page with neither button checked reports don't-receive.
        returnValue.FilterState = 1;

        if (_rdbOnlyReceive.Checked)
          returnValue.FilterState = 0;
        else if (_rdbDontReceive.Checked)
          returnValue.FilterState = 1;

        #region Update language based on flags
        List<uint> languages = new List<uint>(returnValue.SupportedLanguages.Length);
        // Every panel child is cast to UICheckboxFlag, the only type InitializeSettings adds.
        // LanguageIDs come out in panel order, so they are sorted only if SupportedLanguages was.
        foreach (UICheckboxFlag c in _pnlFlags.Controls)
        {
          if (c != null && c.Checked)
          {
            languages.Add(c.LCID);
          }
        }
        returnValue.LanguageIDs = languages.ToArray();
        #endregion Update language based on flags

        return returnValue;
      }

      set
      {
        LanguageFilterUserSettings settings = value as LanguageFilterUserSettings;
        // Values of any other type, and null, are ignored and leave the page unchanged.
        if (settings != null)
        {
          // Stored in the base first so that the getter can later copy its SupportedLanguages.
          base.FilterSettings = settings;

          InitializeSettings(settings);
        }
      }
    }
    #endregion Public Properties

    #region Event assigments:

    protected override void OnLanguageIDChanged(int newLanguageID)
    {
      // Layout is suspended while the base and then this page retranslate, and resumed once at the
      // end.
      this.SuspendLayout();
      base.OnLanguageIDChanged(newLanguageID);

      SetTextResources(newLanguageID);

      this.Refresh();
      this.ResumeLayout();
    }

    #endregion Event assigments

    #region Various:
    private void SetTextResources()
    {
      SetTextResources(ToolbarEnvironment.LanguageID);
    }

    private void SetTextResources(int languageID)
    {
      _tabPageConfiguration.Text = CommonPhrases.GetText(languageID, CommonPhrases.SID.Configuration);
      _tabPageHelp.Text = CommonPhrases.GetText(languageID, CommonPhraseID.Help);

      // IDs 2 and 3 are the two filter options. ID 5 below is the assembled help text, shown under
      // the bold module name.
      _rdbOnlyReceive.Text = LanguageFilterTextResource.GetText(languageID, 2);
      _rdbDontReceive.Text = LanguageFilterTextResource.GetText(languageID, 3);

      // Set Help Content:
      _lblHelpDescription.Text = string.Format("<b>{0}</b><br/><br/>{1}", ModuleFullName, LanguageFilterTextResource.GetText(languageID, 5));
    }
    #endregion Various

    public override string ModuleFullName
    {
      get
      {
        return LanguageFilterTextResource.GetText(ToolbarEnvironment.LanguageID, 0);
      }
    }

    public override string ModuleDescription
    {
      get
      {
        return LanguageFilterTextResource.GetText(ToolbarEnvironment.LanguageID, 1);
      }
    }

    /// <summary>
    /// Wired to Click rather than CheckedChanged, so the Checked changes made by InitializeSettings
    /// don't mark the page as changed.
    /// </summary>
    private void OnRadioButtonClick(object sender, EventArgs e)
    {
      DataChanged = true;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// _pnlFlags is added before _pnlRadioButtons so the top-docked radio panel is laid out first
    /// and the fill-docked flag panel takes the remaining space. The English texts set here are
    /// replaced by SetTextResources.
    /// </summary>
    private void InitializeComponent()
    {
      this._tabControl = new System.Windows.Forms.TabControl();
      this._tabPageConfiguration = new System.Windows.Forms.TabPage();
      this._pnlFlags = new PellaLor.Common.Windows.Controls.DataRepeaterPanel();
      this._pnlRadioButtons = new System.Windows.Forms.Panel();
      this._rdbDontReceive = new System.Windows.Forms.RadioButton();
      this._rdbOnlyReceive = new System.Windows.Forms.RadioButton();
      this._tabPageHelp = new System.Windows.Forms.TabPage();
      this._lblHelpDescription = new PellaLor.Common.Windows.Controls.HtmlLabel();
      this._tabControl.SuspendLayout();
      this._tabPageConfiguration.SuspendLayout();
      this._pnlRadioButtons.SuspendLayout();
      this._tabPageHelp.SuspendLayout();
      this.SuspendLayout();
      // 
      // _tabControl
      // 
      this._tabControl.Controls.Add(this._tabPageConfiguration);
      this._tabControl.Controls.Add(this._tabPageHelp);
      this._tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this._tabControl.Location = new System.Drawing.Point(0, 0);
      this._tabControl.Name = "_tabControl";
      this._tabControl.SelectedIndex = 0;
      this._tabControl.Size = new System.Drawing.Size(500, 450);
      this._tabControl.TabIndex = 0;
      // 
      // _tabPageConfiguration
      // 
      this._tabPageConfiguration.Controls.Add(this._pnlFlags);
      this._tabPageConfiguration.Controls.Add(this._pnlRadioButtons);
      this._tabPageConfiguration.Location = new System.Drawing.Point(4, 22);
      this._tabPageConfiguration.Name = "_tabPageConfiguration";
      this._tabPageConfiguration.Padding = new System.Windows.Forms.Padding(3);
      this._tabPageConfiguration.Size = new System.Drawing.Size(492, 424);
      this._tabPageConfiguration.TabIndex = 0;
      this._tabPageConfiguration.Text = "Configuration";
      this._tabPageConfiguration.UseVisualStyleBackColor = true;
      // 
      // _pnlFlags
      // 
      this._pnlFlags.AutoScroll = true;
      this._pnlFlags.Dock = System.Windows.Forms.DockStyle.Fill;
      this._pnlFlags.Location = new System.Drawing.Point(3, 72);
      this._pnlFlags.Name = "_pnlFlags";
      this._pnlFlags.Size = new System.Drawing.Size(486, 349);
      this._pnlFlags.TabIndex = 2;
      // 
      // _pnlRadioButtons
      // 
      this._pnlRadioButtons.Controls.Add(this._rdbDontReceive);
      this._pnlRadioButtons.Controls.Add(this._rdbOnlyReceive);
      this._pnlRadioButtons.Dock = System.Windows.Forms.DockStyle.Top;
      this._pnlRadioButtons.Location = new System.Drawing.Point(3, 3);
      this._pnlRadioButtons.Name = "_pnlRadioButtons";
      this._pnlRadioButtons.Padding = new System.Windows.Forms.Padding(10);
      this._pnlRadioButtons.Size = new System.Drawing.Size(486, 69);
      this._pnlRadioButtons.TabIndex = 1;
      // 
      // _rdbDontReceive
      // 
      this._rdbDontReceive.AutoSize = true;
      this._rdbDontReceive.Location = new System.Drawing.Point(13, 36);
      this._rdbDontReceive.Name = "_rdbDontReceive";
      this._rdbDontReceive.Size = new System.Drawing.Size(249, 17);
      this._rdbDontReceive.TabIndex = 2;
      this._rdbDontReceive.TabStop = true;
      this._rdbDontReceive.Text = "Don't receive e-mails written in these languages";
      this._rdbDontReceive.UseVisualStyleBackColor = true;
      this._rdbDontReceive.Click += new System.EventHandler(this.OnRadioButtonClick);
      // 
      // _rdbOnlyReceive
      // 
      this._rdbOnlyReceive.AutoSize = true;
      this._rdbOnlyReceive.Location = new System.Drawing.Point(13, 13);
      this._rdbOnlyReceive.Name = "_rdbOnlyReceive";
      this._rdbOnlyReceive.Size = new System.Drawing.Size(245, 17);
      this._rdbOnlyReceive.TabIndex = 1;
      this._rdbOnlyReceive.TabStop = true;
      this._rdbOnlyReceive.Text = "Only receive e-mails written in these languages";
      this._rdbOnlyReceive.UseVisualStyleBackColor = true;
      this._rdbOnlyReceive.Click += new System.EventHandler(this.OnRadioButtonClick);
      // 
      // _tabPageHelp
      // 
      this._tabPageHelp.Controls.Add(this._lblHelpDescription);
      this._tabPageHelp.Location = new System.Drawing.Point(4, 22);
      this._tabPageHelp.Name = "_tabPageHelp";
      this._tabPageHelp.Padding = new System.Windows.Forms.Padding(10);
      this._tabPageHelp.Size = new System.Drawing.Size(492, 424);
      this._tabPageHelp.TabIndex = 1;
      this._tabPageHelp.Text = "Help";
      this._tabPageHelp.UseVisualStyleBackColor = true;
      // 
      // _lblHelpDescription
      // 
      this._lblHelpDescription.Dock = System.Windows.Forms.DockStyle.Fill;
      this._lblHelpDescription.Location = new System.Drawing.Point(10, 10);
      this._lblHelpDescription.Name = "_lblHelpDescription";
      this._lblHelpDescription.Size = new System.Drawing.Size(472, 404);
      this._lblHelpDescription.TabIndex = 0;
      // 
      // LanguageFilterOutlookAdministration
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this._tabControl);
      this.Name = "LanguageFilterOutlookAdministration";
      this.Size = new System.Drawing.Size(500, 450);
      this._tabControl.ResumeLayout(false);
      this._tabPageConfiguration.ResumeLayout(false);
      this._pnlRadioButtons.ResumeLayout(false);
      this._pnlRadioButtons.PerformLayout();
      this._tabPageHelp.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
