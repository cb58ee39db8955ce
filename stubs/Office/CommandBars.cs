// Stand-in for the Office command bars (Office.CommandBars, Office.CommandBarControl; no Office here): an explorer's
// built-in controls, found by FindControl and run by Execute. Outlook's explorer holds the Send/Receive controls
// (ids 5488 and 7095), whose Execute runs the mail transport.
using System;
using System.Collections.Generic;

namespace Office {
    public class CommandBars {
        /// <summary>The built-in controls; the host may remove some to take the add-in down its fallback path.</summary>
        public List<CommandBarControl> Controls { get; } = new List<CommandBarControl>();

        /// <summary>The first control that matches every given criterion (Type, Id, Tag); Missing or null leaves
        /// one out. Null when none matches.</summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible) {
            foreach (CommandBarControl control in Controls) {
                if ((!(Type is int) || control.Type == (int)Type)
                    && (!(Id is int) || control.Id == (int)Id)
                    && (!(Tag is string) || control.Tag == (string)Tag)
                    && (!(Visible is bool) || control.Visible == (bool)Visible)) {
                    return control;
                }
            }
            return null;
        }
    }

    public class CommandBarControl {
        private readonly Action _execute;

        /// <summary>A built-in control of the type (1 is a button) and id, which runs the action.</summary>
        public CommandBarControl(int type, int id, string caption, Action execute) {
            Type = type;
            Id = id;
            Caption = caption;
            Visible = true;
            _execute = execute;
        }

        public int Type { get; }
        public int Id { get; }
        public string Caption { get; }
        public string Tag { get; set; }
        public bool Visible { get; set; }

        public void Execute() {
            _execute();
        }
    }
}
