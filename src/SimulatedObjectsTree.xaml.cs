using System;
using System.Linq;
using System.Windows;
using ABB.Robotics;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;
using ABBInternal.GUISupport;

namespace RobotStudio.UI.Simulation
{
    /// <summary>
    /// Interaction logic for SimulatedObjectsTree.xaml
    /// </summary>
    public partial class SimulatedObjectsTree
    {
        WpfTreeModel _model;
        WpfTreeHeader _ctrlHeader = new WpfTreeHeader(SimulationResource.Controllers);
        WpfTreeHeader _scHeader = new WpfTreeHeader(SimulationResource.SmartComponents);
        WpfTreeHeader _cnvHeader = new WpfTreeHeader(SimulationResource.Conveyors);

        /// <summary>
        /// Creates a new simulated objects tree control
        /// </summary>
        public SimulatedObjectsTree()
        {
            InitializeComponent();
            _model = new WpfTreeModel();
            _model.ExpandRootNodes = true;
            _model.NodePropertyChanged += _model_NodePropertyChanged;
            treeView.TreeModel = _model;
        }

        /// <summary>
        /// Fires for property changes on any node in the model. An indeterminate (null) check state
        /// is reported as checked.
        /// </summary>
        void _model_NodePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var n = sender as SimulationTreeNode;
            if (n != null && e.PropertyName == "IsChecked")
            {
                // bool? -> bool function: null = true
                if (ItemCheckChanged != null) ItemCheckChanged(n.Object, !n.IsChecked.HasValue || n.IsChecked.Value);
            }
            else
                if (e.PropertyName == "IsSelected")
                {
                    if (SelectionChanged != null) SelectionChanged();
                }
        }


        /// <summary>
        /// Event raised when the check state of an item was changed.
        /// </summary>
        public event Action<ProjectObject, bool> ItemCheckChanged;

        /// <summary>
        /// Event raised when the selection state of the tree was changed.
        /// </summary>
        public event Action SelectionChanged;

        /// <summary>
        /// Gets a collection of the selected items.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ProjectObject> Selection
        {
            // Nodes whose Tag is not a ProjectObject yield null entries.
            get { return from n in _model.SelectedNodes select (n.Tag as ProjectObject); }
        }

        /// <summary>
        /// Updates the contents of the tree to match the given station. The check state of the items will be updated based on the given simulation configuration.
        /// </summary>
        /// <param name="stn">The station.</param>
        /// <param name="cfg">The configuration.</param>
        public void Update(Station stn, SimulationConfiguration cfg)
        {
            // update the root node
            _model.Root.Children.Clear();
            if (stn == null) return;
            var root = new SimulationTreeNode(stn, cfg);
            root.CheckBoxVisibility = System.Windows.Visibility.Hidden;
            root.StartExpanded = true;
            _model.Root.Children.Add(root);
            foreach (var c in stn.Irc5Controllers)
            {
                var n = new SimulationTreeNode(c, cfg);
                n.Header = _ctrlHeader;
                n.StartExpanded = true;
                root.Children.Add(n);
                // Motion tasks come first, then non-motion tasks, all added as RsTask children of
                // the controller.
                foreach (var t in c.Tasks.Concat(from t in c.NonMotionTasks select (RsTask)t))
                    n.Children.Add(new SimulationTreeNode(t, cfg));
            }
            foreach (var t in stn.GraphicComponents.OfType<Conveyor>())
            {
                var n = new SimulationTreeNode(t, cfg);
                n.Header = _cnvHeader;
                root.Children.Add(n);
            }
            #region Smart Component
            // Sorted by display name. Components that neither are nor contain a smart component
            // return null and are left out.
            foreach (var c in from c in stn.GraphicComponents orderby c.DisplayName select c)
            {
                var t = UpdateRec(c, cfg);
                if (t != null)
                {
                    t.Header = _scHeader;
                    root.Children.Add(t);
                }
            }
            #endregion
            // select first controller
            var ft = _model.Root.Descendants<SimulationTreeNode>(n => (n.Tag is RsIrc5Controller || (n.Tag is RsTask))).FirstOrDefault();
            if (ft != null) ft.IsSelected = true;
            if (SelectionChanged != null) SelectionChanged();
        }

        /// <summary>
        /// Returns a node for a smart component, or for any component that contains one at some
        /// depth, and null otherwise. Child order follows display name.
        /// </summary>
        internal SimulationTreeNode UpdateRec(GraphicComponent gc, SimulationConfiguration cfg)
        {
            SimulationTreeNode tn = null;
            var sc = gc as SmartComponent;
            // True when the node should keep a usable check box, either because the component
            // itself can be simulated or because it has a child node.
            bool isSmartComponent = sc != null && sc.CanBeSimulated;

            if (sc != null)
                tn = new SimulationTreeNode(gc, cfg);
            var hgc = gc as IHasGraphicComponents;
            if (hgc != null)
            {
                // let's get graphic child components as well
                foreach (var cgc in from c in hgc.GraphicComponents orderby c.DisplayName select c)
                {
                    var t = UpdateRec(cgc, cfg);
                    if (t != null)
                    {
                        isSmartComponent = true;
                        if (tn == null)
                            tn = new SimulationTreeNode(gc, cfg);
                        // Children of protected or base smart components are not shown. Instead
                        // the parent becomes checked when any such child is checked or
                        // indeterminate.
                        if (sc == null || (!sc.IsProtected && !sc.IsBaseComponent))
                            tn.Children.Add(t);
                        else
                            tn.IsChecked = tn.IsChecked.Value || (!t.IsChecked.HasValue || t.IsChecked.Value);
                    }
                }
            }
            // A smart component that cannot be simulated and has no child nodes is shown without a
            // check box and does not notify its parent.
            if (tn != null && sc != null && !isSmartComponent)
            {
                // since there are no nested children
                tn.CheckBoxVisibility = System.Windows.Visibility.Hidden;
                tn.NotifyParent = false;
            }
            return tn;
        }

        /// <summary>
        /// Updates the check states of the items in the tree based on the given simulation configuration.
        /// </summary>
        /// <param name="cfg">The simulation configuration.</param>
        public void UpdateCheckStates(SimulationConfiguration cfg)
        {
            // iterate through the nodes for controllers and smart components
            foreach (var n in from n in _model.Root.Descendants<SimulationTreeNode>()
                              where n.Object is RsIrc5Controller || (n.Object is SmartComponent && ((SmartComponent)n.Object).CanBeSimulated)
                              select n)
            {
                // Only controllers and simulatable smart components are refreshed, so task and
                // conveyor nodes keep their current state.
                n.IsChecked = cfg.SimulatedObjects.Contains(n.Object);
            }
        }
    }

    internal class SimulationTreeNode : WpfCheckedTreeNode
    {
        /// <summary>
        /// Tasks take their state from the Active flag of their controller's task configuration.
        /// Every other object takes it from membership in SimulatedObjects.
        /// </summary>
        internal SimulationTreeNode(ProjectObject obj, SimulationConfiguration cfg)
        {
            Text = obj.ToString();
            Tag = obj;
            CheckBoxVisibility = obj is Station ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            NotifyParent = !(obj is RsTask);
            NotifyChildren = true;
            if (obj is RsTask)
                IsChecked = cfg.ControllerConfigurations[((RsTask)obj).Parent as RsIrc5Controller].TaskConfigurations[obj as RsTask].Active;
            else
                IsChecked = cfg.SimulatedObjects.Contains(obj);
            Image = TreeImageHelper.GetImage(obj.GetType().Name);

        }

        public ProjectObject Object
        {
            get { return Tag as ProjectObject; }
        }
    }

}
