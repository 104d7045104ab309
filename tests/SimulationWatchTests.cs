/*
 * Exercises the simulation watch tool window against a small opened station. The nested Watch
 * helper reaches the window's list view, and its private context menu by reflection, and raises
 * the menu's protected opening and drop-down handlers so items exist before they are read or
 * clicked. OpenStation builds the station that each test opens through Host.Open. The tests then
 * add watches from the menu, set break conditions through an auto-answered dialog, check rows and
 * drive play and stop through host command clicks. They check that checked watches pause a run,
 * that conditions are typed in display units but kept in SI, that renames and removals update the
 * rows, and that the list is saved to a station attribute and read back on open.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal.GUISupport;
using RobotStudio.UI.Simulation;
using Xunit;

namespace Simulation.Tests
{
    public class SimulationWatchTests
    {
        // The SimulationWatch tool window's control, driven through its list view and context menu.
        class Watch
        {
            /// <summary>
            /// Looked up once, when the helper is built, so each Watch works on the window control
            /// that exists at that moment.
            /// </summary>
            public readonly Control Control = UIEnvironment.Windows["SimulationWatch"].Control;
            // The tool window shows the list, so it has a window handle (Mono selects items only then).
            public Watch() { Assert.NotEqual(IntPtr.Zero, List.Handle); }
            /// <summary>
            /// The list is taken as the control's first child, so a change in child order breaks
            /// every helper below.
            /// </summary>
            public ListView List => (ListView)Control.Controls[0];
            /// <summary>
            /// Read from a private field on each use; if the field name no longer matches, GetField
            /// returns null and the GetValue call throws a NullReferenceException.
            /// </summary>
            ContextMenuStrip Menu => (ContextMenuStrip)typeof(SimulationWatchControl)
                .GetField("contextMenuStrip1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Control);

            /// <summary>
            /// Raises OnOpening so the menu builds its items, then takes item 0 as the root that
            /// lists the components. For each text in the path it descends one level and raises
            /// OnDropDownShow, so the next lookup sees a filled submenu. With no path it returns
            /// the root, and OpenMenu("Logic", "Inner") returns Inner with its entries built.
            /// </summary>
            public ToolStripMenuItem OpenMenu(params string[] path)
            {
                Call(Menu, "OnOpening", new CancelEventArgs());
                var item = (ToolStripMenuItem)Menu.Items[0];
                foreach (var text in path)
                {
                    item = Sub(item, text);
                    Call(item, "OnDropDownShow", EventArgs.Empty);
                }
                return item;
            }
            /// <summary>
            /// OfType skips separators and other non-menu entries, and Single throws unless exactly
            /// one menu item carries the text.
            /// </summary>
            public static ToolStripMenuItem Sub(ToolStripMenuItem item, string text) =>
                item.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
            /// <summary>
            /// For example, Add("Logic", "All") adds a row for each watchable entry of Logic.
            /// </summary>
            public void Add(string component, string name) => Sub(OpenMenu(component), name).PerformClick();
            /// <summary>
            /// Matches on column 2, the item name; Single fails if two rows share a name, even
            /// under different owners.
            /// </summary>
            public ListViewItem Row(string name) => List.Items.Cast<ListViewItem>().Single(r => r.SubItems[2].Text == name);
            /// <summary>
            /// Formats columns 1, 2 and 3 as owner/name=value, for example "Logic/Count=0".
            /// </summary>
            public string[] Rows => List.Items.Cast<ListViewItem>()
                .Select(r => r.SubItems[1].Text + "/" + r.SubItems[2].Text + "=" + r.SubItems[3].Text).ToArray();

            /// <summary>
            /// Clears the selection first so that only the named row is the target of the condition
            /// command, which is the third menu entry.
            /// </summary>
            public void Condition(string row, Func<BreakCondition, DialogResult> answer)
            {
                List.SelectedItems.Clear();
                Row(row).Selected = true;
                Assert.True(Menu.Items[2].Enabled);
                // The hook casts each dialog page to BreakCondition; the finally block removes it
                // so that later dialogs are not answered by this callback.
                DialogBox.AutoAnswer = page => answer((BreakCondition)page);
                try { Menu.Items[2].PerformClick(); }
                finally { DialogBox.AutoAnswer = null; }
            }
        }

        /// <summary>
        /// Walks from the runtime type up to object with DeclaredOnly, so protected methods
        /// declared on a base class, such as OnOpening, are found and the first declaring type
        /// wins. If no type declares the method, MissingMethodException is thrown.
        /// </summary>
        static void Call(object target, string method, params object[] args)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (m != null) { m.Invoke(target, args); return; }
            }
            throw new MissingMethodException(method);
        }

        /// <summary>
        /// Searches all descendants by control name; Single requires exactly one match.
        /// </summary>
        static T Find<T>(Control page, string name) where T : Control => (T)page.Controls.Find(name, true).Single();

        // Fills the dialog's "break when" choice; returns OK like a click on OK.
        static Func<BreakCondition, DialogResult> Answer(string op, string value) => page =>
        {
            // Sets the controls in the order a user would: choice, operator, then the right-hand
            // value.
            Find<RadioButton>(page, "radioButton2").Checked = true;
            Find<ComboBox>(page, "comboOperator").SelectedItem = op;
            Find<TextBox>(page, "textBoxRHS").Text = value;
            return DialogResult.OK;
        };

        // Logic (signal diStart, properties Count and Ready) holding Inner (property Dist in metres, shown in mm);
        // Locked is protected and hides its child.
        static SmartComponent OpenStation(out Station station)
        {
            station = new Station { Name = "Station" };
            var config = new SimulationConfiguration { Name = "Configuration" };
            station.SimulationConfigurations.Add(config);
            var sc = new SmartComponent { Name = "Logic" };
            sc.IOSignals.Add(new IOSignal("diStart", IOSignalType.DigitalInput));
            sc.Properties.Add(new DynamicProperty("Count", typeof(int), 0));
            sc.Properties.Add(new DynamicProperty("Ready", typeof(bool), false));
            var inner = new SmartComponent { Name = "Inner" };
            var dist = new DynamicProperty("Dist", typeof(double), 0.1);
            // The Length quantity makes the watch show the SI value 0.1 as "100 mm".
            dist.Attributes.Add(KnownAttributeKey.Quantity, "Length");
            inner.Properties.Add(dist);
            sc.GraphicComponents.Add(inner);
            var locked = new SmartComponent { Name = "Locked", IsProtected = true };
            locked.GraphicComponents.Add(new SmartComponent { Name = "Hidden" });
            station.GraphicComponents.Add(locked);
            station.GraphicComponents.Add(sc);
            // Only Logic is a simulated object; Locked is just part of the station.
            config.SimulatedObjects.Add(sc);
            Host.Open(station);
            return sc;
        }

        [Fact]
        public void CheckedWatchPausesARunOnAChangeAndShowsItsChain()
        {
            var sc = OpenStation(out var station);
            // The component's logic: diStart = 1 counts up.
            sc.IOSignalValueChanged += (s, e) => { if (Equals(e.Signal.Value, 1)) sc.Properties["Count"].Value = (int)sc.Properties["Count"].Value + 1; };
            var w = new Watch();

            // The protected Locked component opens with no entries, while Logic lists All, its
            // properties and signal, a separator with empty text and its child Inner.
            Assert.Equal(new[] { "Locked", "Logic" }, w.OpenMenu().DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
            Assert.Empty(w.OpenMenu("Locked").DropDownItems);
            Assert.Equal(new[] { "All", "Count", "Ready", "diStart", "", "Inner" },
                w.OpenMenu("Logic").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
            w.Add("Logic", "All");
            Assert.Equal(new[] { "Logic/Count=0", "Logic/Ready=False", "Logic/diStart=0" }, w.Rows);
            // Once all of Logic's items are watched, only the Inner submenu remains in its
            // entries.
            Assert.Equal(new[] { "Inner" }, w.OpenMenu("Logic").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

            // A checked row arms the watch, so a change to its value pauses the run.
            w.Row("Count").Checked = true;
            Host.Click("SimulationPlay");
            // One step is needed before the state reads Running.
            Simulator.AdvanceStep();
            Assert.Equal(SimulationState.Running, Simulator.State);
            sc.IOSignals["diStart"].Value = 1;
            // The signal change drives Count from 0 to 1 through the handler, and the checked
            // Count watch pauses the run.
            Assert.Equal(SimulationState.Resumed, Simulator.State);
            var row = w.Row("Count");
            // Column 3 holds the new value and column 4 holds the chain back to the signal change
            // that caused it.
            Assert.Equal(new[] { "1", " <- Logic/diStart (1)" }, new[] { row.SubItems[3].Text, row.SubItems[4].Text });
            Assert.Equal(Color.Red, row.ForeColor);
            Assert.True(row.Font.Bold);
            Assert.Equal(Color.Black, w.Row("diStart").ForeColor);

            // Playing again continues the run and clears the red colour and the chain text.
            Host.Click("SimulationPlay");
            Assert.Equal(SimulationState.Running, Simulator.State);
            Assert.Equal(Color.Black, w.Row("Count").ForeColor);
            Assert.Equal("", w.Row("Count").SubItems[4].Text);
            sc.Properties["Ready"].Value = true;   // not checked: the run goes on
            Assert.Equal(SimulationState.Running, Simulator.State);
            Host.Click("SimulationStop");

            // A rename updates the owner column of every row of that component.
            sc.Name = "Counter";
            Assert.Equal(new[] { "Counter/Count=1", "Counter/Ready=True", "Counter/diStart=1" }, w.Rows);
            w.Row("Ready").Selected = true;
            // The Delete key, raised through the protected OnKeyDown, removes the selected row.
            Call(w.List, "OnKeyDown", new KeyEventArgs(Keys.Delete));
            Assert.Equal(new[] { "Counter/Count=1", "Counter/diStart=1" }, w.Rows);
            // Removing the signal, and then the whole component, removes the matching rows.
            sc.IOSignals.Remove(sc.IOSignals["diStart"]);
            Assert.Equal(new[] { "Counter/Count=1" }, w.Rows);
            station.GraphicComponents.Remove(sc);
            Assert.Empty(w.Rows);
        }

        [Fact]
        public void ConditionIsTypedInDisplayUnitsKeptInSIAndBreaksWhenTrue()
        {
            var sc = OpenStation(out _);
            var dist = sc.GraphicComponents.OfType<SmartComponent>().Single().Properties["Dist"];
            var w = new Watch();
            w.Add("Logic", "Ready");
            // A child's property is added by going one menu level deeper.
            Watch.Sub(w.OpenMenu("Logic", "Inner"), "Dist").PerformClick();
            Assert.Equal("Inner/Dist=100 mm", w.Rows[1]);

            string[] ops = null;
            // For a bool property the operator list holds only "=" and "!=", and Cancel leaves the
            // row unchanged.
            w.Condition("Ready", page => { ops = Find<ComboBox>(page, "comboOperator").Items.Cast<string>().ToArray(); return DialogResult.Cancel; });
            Assert.Equal(new[] { "=", "!=" }, ops);

            bool couldApply = true;
            // With "far" as the value CanApply is false, so returning OK still stores no condition
            // and column 0 stays empty.
            w.Condition("Dist", page =>
            {
                Answer(">", "far")(page);
                couldApply = page.CanApply;
                return DialogResult.OK;
            });
            Assert.False(couldApply);
            Assert.Equal("", w.Row("Dist").Text);

            // 250 entered in mm is kept as 0.25 m in column 6 and shown as "Dist > 250 mm" in
            // column 0.
            w.Condition("Dist", Answer(">", "250"));
            Assert.Equal("Dist > 0.25", w.Row("Dist").SubItems[6].Text);
            Assert.Equal("Dist > 250 mm", w.Row("Dist").Text);
            w.Condition("Dist", page =>
            {
                // Reopening the dialog converts the stored 0.25 back to 250 with the mm unit
                // label.
                Assert.Equal(new[] { ">", "250", "mm" }, new[] { "comboOperator", "textBoxRHS", "unitLabel1" }.Select(n => Find<Control>(page, n).Text));
                Assert.True(page.CanApply);
                return DialogResult.Cancel;
            });

            w.Row("Dist").Checked = true;
            Host.Click("SimulationPlay");
            // 0.2 m (200 mm) is not above 250 mm, so the run goes on, while 0.3 m (300 mm) meets
            // the condition and pauses it.
            dist.Value = 0.2;
            Assert.Equal(SimulationState.Running, Simulator.State);
            dist.Value = 0.3;
            Assert.Equal(SimulationState.Resumed, Simulator.State);
            Assert.Equal(Color.Red, w.Row("Dist").ForeColor);
            Assert.Equal("300 mm", w.Row("Dist").SubItems[3].Text);
            Host.Click("SimulationStop");

            // A condition that already holds pauses a fresh run at once.
            Host.Click("SimulationPlay");
            // Dist is still 0.3, so the condition holds as soon as the run starts.
            Assert.Equal(SimulationState.Resumed, Simulator.State);
            Host.Click("SimulationStop");
        }

        [Fact]
        public void StringConditionBreaksOnTheWholeValue()
        {
            var sc = OpenStation(out _);
            sc.Properties.Add(new DynamicProperty("Status", typeof(string), "idle"));
            var w = new Watch();
            w.Add("Logic", "Status");
            w.Condition("Status", Answer("=", "part done"));
            w.Row("Status").Checked = true;
            Host.Click("SimulationPlay");
            // "part" is only a prefix of "part done" and does not match; only the whole string
            // breaks.
            sc.Properties["Status"].Value = "part";
            Assert.Equal(SimulationState.Running, Simulator.State);
            sc.Properties["Status"].Value = "part done";
            Assert.Equal(SimulationState.Resumed, Simulator.State);
            Host.Click("SimulationStop");
        }

        [Fact]
        public void ADisposedWatchNoLongerFollowsTheProjectOrItsObjects()
        {
            var sc = OpenStation(out var station);
            var w = new Watch();
            w.Add("Logic", "Count");
            w.Condition("Count", Answer("=", "3"));
            w.Row("Count").Checked = true;
            // The save stores the checked Count watch in the station attribute.
            station.RaiseSaving();
            var closed = new SimulationWatchControl();
            Host.Open();
            // Reopening the station loads the stored list into both the tool window and the second
            // control.
            Host.Open(station);   // both lists load the checked watch
            // After disposal, the second control's checked copy neither pauses the run when Count
            // reaches 3 nor writes break="True" on the next save.
            closed.Dispose();
            w.Row("Count").Checked = false;
            Host.Click("SimulationPlay");
            sc.Properties["Count"].Value = 3;
            Assert.Equal(SimulationState.Running, Simulator.State);
            Host.Click("SimulationStop");
            station.RaiseSaving();
            Assert.Contains("break=\"False\"", station.Attributes["SimulationWatch"]);
        }

        [Fact]
        public void WatchListIsStoredOnSaveAndRestoredOnOpen()
        {
            var sc = OpenStation(out var station);
            var w = new Watch();
            w.Add("Logic", "All");
            w.Condition("Count", Answer("=", "3"));
            w.Row("Count").Checked = true;
            // The condition is saved as its display text, for example condition="Count = 3".
            station.RaiseSaving();
            string saved = station.Attributes["SimulationWatch"];
            Assert.Contains("condition=\"Count = 3\"", saved);

            Host.Open();
            // Closing the station empties the list.
            Assert.Empty(w.Rows);
            sc.Properties.Remove(sc.Properties["Ready"]);
            sc.Properties["Count"].Value = 2;
            // Edits made while the station is closed are not written, so the saved attribute is
            // unchanged.
            station.RaiseSaving();   // no longer open: its stored list stays
            Assert.Equal(saved, station.Attributes["SimulationWatch"]);

            Host.Open(station);
            // Reopening restores the rows minus the removed Ready property, with current values,
            // check flags and condition text.
            Assert.Equal(new[] { "Logic/Count=2", "Logic/diStart=0" }, w.Rows);
            Assert.Equal(new[] { true, false }, w.List.Items.Cast<ListViewItem>().Select(r => r.Checked));
            Assert.Equal("Count = 3", w.Row("Count").Text);
        }
    }
}
