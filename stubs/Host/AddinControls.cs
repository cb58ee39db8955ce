// Part of the start (stubs/Host), standing in for the Office ribbon and command bars that Add-in Express fills with the
// module's controls (no Office host here): renders the module's ribbon tabs, groups, buttons and menus, its command
// bars (with their hosted .NET controls, such as the logo) and its context menus as plain WinForms tool strips. A
// click raises the component's OnClick/Click; Sync copies captions, icons, Enabled and Visible again after the add-in
// changed them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.MSO;

namespace Stubs.Host {
    public sealed class AddinControls {
        private readonly IContainer _container;
        private readonly List<Action> _updates = new List<Action>();

        public AddinControls(IContainer container) {
            _container = container;
        }

        /// <summary>A strip laid out in a row of strips, its items side by side, at their own size.</summary>
        public static void Layout(ToolStrip strip) {
            strip.Dock = DockStyle.None;
            strip.GripStyle = ToolStripGripStyle.Hidden;
            strip.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            strip.AutoSize = true;
            strip.ImageScalingSize = new Size(16, 16);
            strip.ShowItemToolTips = false;
        }

        /// <summary>Copies the components' state onto the tool-strip items made for them.</summary>
        public void Sync() {
            foreach (Action update in _updates) {
                update();
            }
        }

        /// <summary>One tool strip per ribbon group of the tabs shown in the ribbon (explorer, mail read).</summary>
        public IEnumerable<ToolStrip> RibbonGroups(ADXRibbons ribbon) {
            foreach (object component in _container.Components) {
                ADXRibbonTab tab = component as ADXRibbonTab;
                if (tab == null || (tab.Ribbons & ribbon) == 0) {
                    continue;
                }
                foreach (ADXRibbonComponent control in tab.Controls) {
                    ADXRibbonGroup group = control as ADXRibbonGroup;
                    if (group == null) {
                        continue;
                    }
                    ToolStrip strip = new ToolStrip { MinimumSize = new Size(0, 44) };
                    ToolStripLabel caption = new ToolStripLabel { ForeColor = SystemColors.GrayText, Alignment = ToolStripItemAlignment.Left };
                    foreach (ADXRibbonComponent item in group.Controls) {
                        ToolStripItem made = RibbonItem(item, true, true);
                        made.TextImageRelation = TextImageRelation.ImageAboveText;
                        strip.Items.Add(made);
                    }
                    strip.Items.Add(new ToolStripSeparator());
                    strip.Items.Add(caption);
                    Register(() => {
                        caption.Text = group.Caption;
                        strip.Visible = tab.Visible && group.Visible;
                    }, true);
                    yield return strip;
                }
            }
        }

        /// <summary>The explorer's command bars (the classic toolbar): buttons, popups and hosted controls.</summary>
        public IEnumerable<ToolStrip> CommandBars() {
            foreach (object component in _container.Components) {
                ADXOlExplorerCommandBar bar = component as ADXOlExplorerCommandBar;
                if (bar == null) {
                    continue;
                }
                ToolStrip strip = new ToolStrip();
                foreach (ADXCommandBarControl control in bar.Controls) {
                    if (control.BeginGroup) {
                        strip.Items.Add(Follow(new ToolStripSeparator(), control));
                    }
                    strip.Items.Add(CommandBarItem(control, true, true));
                }
                _updates.Add(() => strip.Visible = bar.Visible);
                yield return strip;
            }
        }

        /// <summary>
        /// The module's items for the explorer's item context menu, made afresh each time it opens: the ribbon context
        /// menus (for one or several items) in the ribbon UI, the classic context menu before.
        /// </summary>
        public void FillContextMenu(ToolStripItemCollection items, bool ribbonUI, int selectedCount) {
            string menuName = selectedCount > 1 ? "Outlook.Explorer.ContextMenuMultipleItems" : "Outlook.Explorer.ContextMenuMailItem";
            foreach (object component in _container.Components) {
                ADXRibbonContextMenu ribbonMenu = component as ADXRibbonContextMenu;
                if (ribbonUI && ribbonMenu != null && ribbonMenu.ContextMenuNames.Contains(menuName) && ribbonMenu.Visible) {
                    foreach (ADXRibbonComponent control in ribbonMenu.Controls) {
                        ToolStripItem item = RibbonItem(control, false, false);
                        item.Enabled &= ribbonMenu.Enabled;
                        Add(items, item);
                    }
                }
                ADXContextMenu classicMenu = component as ADXContextMenu;
                if (!ribbonUI && classicMenu != null && classicMenu.Visible) {
                    foreach (ADXCommandBarControl control in classicMenu.Controls) {
                        if (control.BeginGroup && items.Count != 0) {
                            items.Add(new ToolStripSeparator());
                        }
                        ToolStripItem item = CommandBarItem(control, false, false);
                        item.Enabled &= classicMenu.Enabled;
                        Add(items, item);
                    }
                }
            }
        }

        private static void Add(ToolStripItemCollection items, ToolStripItem item) {
            if (item.Available) {
                items.Add(item);
            }
        }

        /// <summary>A ribbon button or menu: on the strip (topLevel) or as a menu item; keepInSync false copies its state once.</summary>
        private ToolStripItem RibbonItem(ADXRibbonComponent control, bool topLevel, bool keepInSync) {
            ADXRibbonMenu menu = control as ADXRibbonMenu;
            ToolStripItem item;
            if (menu != null) {
                ToolStripDropDownItem dropDown = topLevel ? (ToolStripDropDownItem)new ToolStripDropDownButton() : new ToolStripMenuItem();
                foreach (ADXRibbonComponent child in menu.Controls) {
                    dropDown.DropDownItems.Add(RibbonItem(child, false, keepInSync));
                }
                item = dropDown;
            } else {
                item = topLevel ? (ToolStripItem)new ToolStripButton() : new ToolStripMenuItem();
                ADXRibbonButton button = control as ADXRibbonButton;
                if (button != null) {
                    item.Click += (sender, e) => button.RaiseOnClick();
                }
            }
            Action update = () => Copy(item, control.Caption, control.ImageList, control.Image, control.Enabled, control.Visible);
            Register(update, keepInSync);
            return item;
        }

        /// <summary>A command-bar control: on the strip (topLevel) or as a menu item; keepInSync false copies its state once.</summary>
        private ToolStripItem CommandBarItem(ADXCommandBarControl control, bool topLevel, bool keepInSync) {
            ToolStripItem item;
            ADXCommandBarButton button = control as ADXCommandBarButton;
            ADXCommandBarPopup popup = control as ADXCommandBarPopup;
            ADXCommandBarAdvancedControl advanced = control as ADXCommandBarAdvancedControl;
            if (popup != null) {
                ToolStripDropDownItem dropDown = topLevel ? (ToolStripDropDownItem)new ToolStripDropDownButton() : new ToolStripMenuItem();
                foreach (ADXCommandBarControl child in popup.Controls) {
                    if (child.BeginGroup) {
                        dropDown.DropDownItems.Add(new ToolStripSeparator());
                    }
                    dropDown.DropDownItems.Add(CommandBarItem(child, false, keepInSync));
                }
                item = dropDown;
            } else if (advanced != null && advanced.Control != null) {
                Panel frame = new Panel { Size = advanced.Control.Size, Margin = Padding.Empty };
                frame.Controls.Add(advanced.Control);
                item = new ToolStripControlHost(frame) { AutoSize = false, Size = frame.Size };
                Register(() => {
                    item.Available = advanced.Visible;
                    item.Enabled = advanced.Enabled;
                }, keepInSync);
                return item;
            } else {
                item = topLevel ? (ToolStripItem)new ToolStripButton { TextImageRelation = TextImageRelation.ImageBeforeText } : new ToolStripMenuItem();
                if (button != null) {
                    item.Click += (sender, e) => button.RaiseClick();
                }
            }
            Action update = () => Copy(item, control.Caption, button != null ? button.ImageList : null, button != null ? button.Image : -1, control.Enabled, control.Visible);
            Register(update, keepInSync);
            return item;
        }

        private ToolStripItem Follow(ToolStripItem item, ADXCommandBarControl control) {
            _updates.Add(() => item.Available = control.Visible);
            return item;
        }

        private void Register(Action update, bool keepInSync) {
            update();
            if (keepInSync) {
                _updates.Add(update);
            }
        }

        private static void Copy(ToolStripItem item, string caption, ImageList imageList, int image, bool enabled, bool visible) {
            if (item.Text != caption) {
                item.Text = caption;
            }
            bool hasImage = imageList != null && image >= 0 && image < imageList.Images.Count;
            object key = hasImage ? Tuple.Create(imageList, image, imageList.Images.Count) : null;
            if (!Equals(item.Tag, key)) {
                item.Tag = key;
                item.Image = hasImage ? imageList.Images[image] : null;
            }
            item.Enabled = enabled;
            item.Available = visible;
        }
    }
}
