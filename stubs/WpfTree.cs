// Stand-in for the host application: the WPF tree (model of nodes, check-box nodes, group headers and the view that shows them).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ABB.Robotics.RobotStudio.UI
{
    // A group heading shown above the nodes that carry it.
    public class WpfTreeHeader
    {
        public WpfTreeHeader(string text) { Text = text; }
        public string Text { get; }
        public override string ToString() => Text;
    }

    public class WpfTreeNode : INotifyPropertyChanged
    {
        string text;
        object tag;
        ImageSource image;
        WpfTreeHeader header;
        bool startExpanded, isSelected;

        public WpfTreeNode() { Children = new NodeCollection(this); }

        internal WpfTreeModel OwnerModel;
        public WpfTreeNode Parent { get; private set; }
        public WpfTreeModel Model => OwnerModel ?? Parent?.Model;
        public ObservableCollection<WpfTreeNode> Children { get; }

        // Keeps each child's Parent link.
        class NodeCollection : ObservableCollection<WpfTreeNode>
        {
            readonly WpfTreeNode owner;
            public NodeCollection(WpfTreeNode owner) { this.owner = owner; }
            protected override void InsertItem(int i, WpfTreeNode n) { n.Parent = owner; base.InsertItem(i, n); }
            protected override void SetItem(int i, WpfTreeNode n) { this[i].Parent = null; n.Parent = owner; base.SetItem(i, n); }
            protected override void RemoveItem(int i) { this[i].Parent = null; base.RemoveItem(i); }
            protected override void ClearItems() { foreach (var n in this) n.Parent = null; base.ClearItems(); }
        }

        public string Text { get => text; set => Set(ref text, value, nameof(Text)); }
        public object Tag { get => tag; set => Set(ref tag, value, nameof(Tag)); }
        public ImageSource Image { get => image; set => Set(ref image, value, nameof(Image)); }
        public WpfTreeHeader Header { get => header; set => Set(ref header, value, nameof(Header)); }
        public bool StartExpanded { get => startExpanded; set => Set(ref startExpanded, value, nameof(StartExpanded)); }

        // One node is selected at a time: selecting a node clears the others of its model.
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) return;
                if (value && Model != null)
                    foreach (var n in Model.Root.Descendants<WpfTreeNode>().Where(n => n != this && n.isSelected).ToList())
                        n.IsSelected = false;
                Set(ref isSelected, value, nameof(IsSelected));
            }
        }

        public IEnumerable<T> Descendants<T>() where T : WpfTreeNode => Descendants<T>(n => true);

        public IEnumerable<T> Descendants<T>(Func<T, bool> match) where T : WpfTreeNode
        {
            foreach (var c in Children)
            {
                if (c is T t && match(t)) yield return t;
                foreach (var d in c.Descendants(match)) yield return d;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, string name)
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(name);
        }

        protected void OnPropertyChanged(string name)
        {
            var e = new PropertyChangedEventArgs(name);
            PropertyChanged?.Invoke(this, e);
            Model?.RaiseNodePropertyChanged(this, e);
        }

        public override string ToString() => Text;
    }

    // A node with a check box: checking pushes the state down to the children and up to the parent (mixed = null).
    public class WpfCheckedTreeNode : WpfTreeNode
    {
        bool? isChecked = false;
        Visibility checkBoxVisibility = Visibility.Visible;
        bool propagating;

        public bool NotifyParent { get; set; } = true;
        public bool NotifyChildren { get; set; } = true;
        public Visibility CheckBoxVisibility { get => checkBoxVisibility; set => Set(ref checkBoxVisibility, value, nameof(CheckBoxVisibility)); }

        public bool? IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
                if (propagating) return;
                if (NotifyChildren && value.HasValue) PushDown(value.Value);
                if (NotifyParent) (Parent as WpfCheckedTreeNode)?.UpdateFromChildren();
            }
        }

        void PushDown(bool value)
        {
            if (!NotifyChildren) return;
            foreach (var c in Children.OfType<WpfCheckedTreeNode>())
            {
                c.propagating = true;
                try { c.IsChecked = value; c.PushDown(value); }
                finally { c.propagating = false; }
            }
        }

        void UpdateFromChildren()
        {
            var states = Children.OfType<WpfCheckedTreeNode>().Where(c => c.NotifyParent).Select(c => c.IsChecked).Distinct().ToList();
            if (states.Count == 0) return;
            bool? state = states.Count == 1 ? states[0] : null;
            propagating = true;
            try { IsChecked = state; }
            finally { propagating = false; }
            if (NotifyParent) (Parent as WpfCheckedTreeNode)?.UpdateFromChildren();
        }
    }

    public class WpfTreeModel
    {
        public WpfTreeModel() { Root = new WpfTreeNode { OwnerModel = this }; }
        public WpfTreeNode Root { get; }
        public bool ExpandRootNodes { get; set; }
        public IEnumerable<WpfTreeNode> SelectedNodes => Root.Descendants<WpfTreeNode>(n => n.IsSelected);
        public event PropertyChangedEventHandler NodePropertyChanged;
        internal void RaiseNodePropertyChanged(WpfTreeNode node, PropertyChangedEventArgs e) => NodePropertyChanged?.Invoke(node, e);
    }

    // Shows a WpfTreeModel: one item per node (check box, image, text), with a heading item where a group header starts.
    public class WpfTreeView : TreeView
    {
        WpfTreeModel model;
        // One rebuild handler per children collection, replaced whenever that level is rebuilt.
        readonly Dictionary<ObservableCollection<WpfTreeNode>, NotifyCollectionChangedEventHandler> watched = new Dictionary<ObservableCollection<WpfTreeNode>, NotifyCollectionChangedEventHandler>();

        public WpfTreeModel TreeModel
        {
            get => model;
            set { model = value; Build(Items, model?.Root, 0); }
        }

        void Build(ItemCollection items, WpfTreeNode parent, int depth)
        {
            items.Clear();
            if (parent == null) return;
            if (watched.TryGetValue(parent.Children, out var old)) parent.Children.CollectionChanged -= old;
            NotifyCollectionChangedEventHandler rebuild = (s, e) => Build(items, parent, depth);
            watched[parent.Children] = rebuild;
            parent.Children.CollectionChanged += rebuild;
            WpfTreeHeader last = null;
            foreach (var node in parent.Children)
            {
                if (node.Header != null && node.Header != last)
                    items.Add(new TreeViewItem { Header = new TextBlock { Text = node.Header.Text, FontWeight = FontWeights.Bold }, Focusable = false });
                last = node.Header;
                items.Add(CreateItem(node, depth));
            }
        }

        TreeViewItem CreateItem(WpfTreeNode node, int depth)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            if (node is WpfCheckedTreeNode)
            {
                var check = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
                check.SetBinding(ToggleButtonIsChecked, new Binding(nameof(WpfCheckedTreeNode.IsChecked)) { Source = node, Mode = BindingMode.TwoWay });
                check.SetBinding(VisibilityProperty, new Binding(nameof(WpfCheckedTreeNode.CheckBoxVisibility)) { Source = node });
                row.Children.Add(check);
            }
            var image = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) };
            image.SetBinding(Image.SourceProperty, new Binding(nameof(WpfTreeNode.Image)) { Source = node });
            row.Children.Add(image);
            var text = new TextBlock();
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(WpfTreeNode.Text)) { Source = node });
            row.Children.Add(text);

            var item = new TreeViewItem { Header = row, Tag = node, IsExpanded = node.StartExpanded || (depth == 0 && model.ExpandRootNodes) };
            item.SetBinding(TreeViewItem.IsSelectedProperty, new Binding(nameof(WpfTreeNode.IsSelected)) { Source = node, Mode = BindingMode.TwoWay });
            Build(item.Items, node, depth + 1);
            return item;
        }

        static readonly DependencyProperty ToggleButtonIsChecked = System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;
    }
}
