/*
 * One row of the language list: a flag picture plus a checkbox labelled with the name of the
 * language for the LCID it holds. Setting LCID loads the matching flag bitmap if its file exists,
 * then retranslates the label. User clicks on the checkbox set DataChanged on the owning settings
 * page.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PellaLor.Common.IO;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.Language.Toolbar.Outlook
{
  using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;

  [ComVisible(false)]
  public class UICheckboxFlag : BasePluginOutlookAdministration
  {

    private uint _lcid;
    private Image _image;
    private readonly LanguageFilterOutlookAdministration _parent;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.PictureBox _picFlag;
    private System.Windows.Forms.CheckBox _chkFlag;

    public UICheckboxFlag(LanguageFilterOutlookAdministration parent)
    {
      InitializeComponent();

      _parent = parent;
    }

    protected override void OnLanguageIDChanged(int newLanguageID)
    {
      this.SuspendLayout();
      base.OnLanguageIDChanged(newLanguageID);

      SetTextResource(newLanguageID);

      this.ResumeLayout();
    }

    private void SetTextResource()
    {
      SetTextResource(ToolbarEnvironment.LanguageID);
    }

    /// <summary>
    /// Convert.ToInt32 throws OverflowException for an LCID above int.MaxValue. Otherwise the value
    /// is cast to LCIDEnum to get the language's name in languageID.
    /// </summary>
    private void SetTextResource(int languageID)
    {
      _chkFlag.Text = TextResource.GetLanguageNameTranslated(languageID, (TextResource.LCIDEnum)Convert.ToInt32(_lcid));
    }

    public uint LCID
    {
      get
      {
        return _lcid;
      }
      set
      {
        _lcid = value;

        #region Setup image:
        // The bitmap this control loaded earlier is disposed first, so repeated LCID changes don't
        // keep old images alive.
        if (_image != null)
        {
          _image.Dispose();
          _image = null;

          _picFlag.Image = null;
        }

        // If no flag name comes back, or the file is missing under the resource path, the picture
        // box stays empty.
        string imageFile = ResourcePathDefinitions.GetFlagResource(Convert.ToInt32(_lcid));

        // Try to load flag if relatively named flag is found:
        if (!string.IsNullOrEmpty(imageFile))
        {
          imageFile = Path.Combine(ToolbarEnvironment.ResourcePath, "Common/web/img/Flags/" + imageFile);

          if (FileHelper.FileExists(imageFile))
          {
            _image = new Bitmap(imageFile);
            if (_image != null)
            {
              // Any image still on the picture box is detached and disposed before the new bitmap
              // is shown.
              Image temp = _picFlag.Image;
              _picFlag.Image = null;

              if (temp != null)
              {
                temp.Dispose();
                temp = null;
              }
              _picFlag.Image = _image;
            }
          }
        }
        #endregion Setup image

        // Runs last so the label follows the new LCID even when no flag was loaded.
        SetTextResource();
      }
    }

    public bool Checked
    {
      get
      {
        return _chkFlag.Checked;
      }
      set
      {
        _chkFlag.Checked = value;
      }
    }

    /// <summary>
    /// Uses Click, not CheckedChanged, so only user clicks mark the page changed, not the Checked
    /// setter.
    /// </summary>
    private void _chkFlag_Click(object sender, EventArgs e)
    {
      _parent.DataChanged = true;
    }

    protected override void Dispose(bool disposing)
    {
      // The loaded bitmap is released even when disposing is false.
      if (_image != null)
      {
        _image.Dispose();
        _image = null;

        _picFlag.Image = null;
      }

      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this._picFlag = new System.Windows.Forms.PictureBox();
      this._chkFlag = new System.Windows.Forms.CheckBox();
      ((System.ComponentModel.ISupportInitialize)(this._picFlag)).BeginInit();
      this.SuspendLayout();
      // 
      // _picFlag
      // 
      this._picFlag.Location = new System.Drawing.Point(5, 5);
      this._picFlag.Name = "_picFlag";
      this._picFlag.Size = new System.Drawing.Size(18, 12);
      this._picFlag.TabIndex = 0;
      this._picFlag.TabStop = false;
      // 
      // _chkFlag
      // 
      this._chkFlag.AutoSize = true;
      this._chkFlag.Location = new System.Drawing.Point(29, 3);
      this._chkFlag.Name = "_chkFlag";
      this._chkFlag.Size = new System.Drawing.Size(74, 17);
      this._chkFlag.TabIndex = 1;
      this._chkFlag.Text = "Language";
      this._chkFlag.UseVisualStyleBackColor = true;
      this._chkFlag.Click += new System.EventHandler(this._chkFlag_Click);
      // 
      // UICheckboxFlag
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this._chkFlag);
      this.Controls.Add(this._picFlag);
      this.Name = "UICheckboxFlag";
      this.Size = new System.Drawing.Size(225, 26);
      ((System.ComponentModel.ISupportInitialize)(this._picFlag)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
