/*
 * Abstract environment shared by the toolbar controls as a singleton: it carries the current
 * language ID, resource path and trace source, and raises OnLanguageIDChanged when the language
 * changes.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls
{
    [ComVisible(false)]
    abstract public class ToolbarEnvironment : ExDisposable, ISingleton
    {
        [ComVisible(false)]
        public delegate void LanguageIDChanged(int newLanguageID);
        public event LanguageIDChanged OnLanguageIDChanged;

        abstract public string ResourcePath { get; }
        abstract public TraceSource TraceSource { get; }

        /// <summary>
        /// Always replaced by the constructor argument, as the only constructor assigns it.
        /// </summary>
        private int _languageID = 2057;//GB_LANGUAGE_ID

        protected ToolbarEnvironment(int languageID)
        {
            _languageID = languageID;
        }

        public int LanguageID
        {
            get
            {
                return _languageID;
            }
            set
            {
                // Assigning the same ID raises nothing. The handler list is copied first, so a
                // handler removed by another thread between the null check and the call cannot
                // cause a call on null.
                if (_languageID != value)
                {
                    _languageID = value;

                    LanguageIDChanged callBack = OnLanguageIDChanged;
                    if (callBack != null)
                    {
                        callBack(_languageID);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
        }

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get
            {
                return SingletonDisposeStrategyEnum.Normal;
            }
        }
    }
}
