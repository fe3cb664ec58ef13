using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// 並べ替えの挿入位置に線を引くアドーナー。最後の項目の後ろなら下端に引く。
    /// </summary>
    public class InsertionAdorner : Adorner
    {
        private readonly bool isLastItem;
        private readonly AdornerLayer layer;
        private static readonly Pen pen = new Pen(Brushes.DarkOrange, 3);

        public InsertionAdorner(UIElement adornedElement, bool isLastItem) : base(adornedElement)
        {
            this.isLastItem = isLastItem;
            IsHitTestVisible = false;
            layer = AdornerLayer.GetAdornerLayer(adornedElement);
            layer?.Add(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = AdornedElement.RenderSize;
            double y = isLastItem ? size.Height : 0;
            drawingContext.DrawLine(pen, new Point(0, y), new Point(size.Width, y));
        }

        public void Detach()
        {
            layer?.Remove(this);
        }
    }

    /// <summary>
    /// ドラッグ中の項目をマウスに付いて描くアドーナー
    /// </summary>
    public class DragContentAdorner : Adorner
    {
        private readonly ContentPresenter presenter;
        private readonly AdornerLayer layer;
        private readonly Point offset;
        private Point position;

        public DragContentAdorner(UIElement adornedElement, object data, DataTemplate template, Point offset) : base(adornedElement)
        {
            this.offset = offset;
            presenter = new ContentPresenter { Content = data, ContentTemplate = template, Opacity = 0.7 };
            IsHitTestVisible = false;
            layer = AdornerLayer.GetAdornerLayer(adornedElement);
            layer?.Add(this);
        }

        /// <summary>
        /// 画面座標でドラッグ中の位置を与える
        /// </summary>
        public void SetScreenPosition(Point screenPosition)
        {
            position = AdornedElement.PointFromScreen(screenPosition);
            layer?.Update(AdornedElement);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            presenter.Measure(constraint);
            return presenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            presenter.Arrange(new Rect(presenter.DesiredSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return presenter;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup group = new GeneralTransformGroup();
            group.Children.Add(base.GetDesiredTransform(transform));
            group.Children.Add(new TranslateTransform(position.X - offset.X, position.Y - offset.Y));
            return group;
        }

        public void Detach()
        {
            layer?.Remove(this);
        }
    }

    /// <summary>
    /// ItemsControl の項目とそのコンテナーを行き来する拡張メソッド（ドラッグでの並べ替え用）
    /// </summary>
    public static class ItemsControlExtensions
    {
        /// <summary>要素を含む項目コンテナー。項目の外なら null。</summary>
        public static UIElement GetItemContainer(this ItemsControl itemsControl, DependencyObject element)
        {
            while (element != null && element != itemsControl)
            {
                if (itemsControl.ItemContainerGenerator.ItemFromContainer(element) != DependencyProperty.UnsetValue)
                {
                    return element as UIElement;
                }
                element = VisualTreeHelper.GetParent(element);
            }
            return null;
        }

        /// <summary>要素の属する項目のデータ</summary>
        public static object GetItemData(this ItemsControl itemsControl, DependencyObject element)
        {
            UIElement container = itemsControl.GetItemContainer(element);
            return container == null ? null : itemsControl.ItemContainerGenerator.ItemFromContainer(container);
        }

        public static int? GetItemIndex(this ItemsControl itemsControl, object data)
        {
            if (data == null) return null;
            int index = itemsControl.Items.IndexOf(data);
            return index < 0 ? (int?)null : index;
        }

        public static UIElement GetLastContainer(this ItemsControl itemsControl)
        {
            if (itemsControl.Items.Count == 0) return null;
            return itemsControl.ItemContainerGenerator.ContainerFromIndex(itemsControl.Items.Count - 1) as UIElement;
        }

        /// <summary>画面座標の点を項目内の座標にする</summary>
        public static Point PointToItem(this ItemsControl itemsControl, DependencyObject element, Point screenPoint)
        {
            UIElement container = itemsControl.GetItemContainer(element);
            return container == null ? screenPoint : container.PointFromScreen(screenPoint);
        }

        public static void InsertItemAt(this ItemsControl itemsControl, int index, object data)
        {
            IList list = itemsControl.ItemsSource as IList;
            if (list != null) list.Insert(index, data); else itemsControl.Items.Insert(index, data);
        }

        public static void AddItem(this ItemsControl itemsControl, object data)
        {
            IList list = itemsControl.ItemsSource as IList;
            if (list != null) list.Add(data); else itemsControl.Items.Add(data);
        }

        public static void RemoveItem(this ItemsControl itemsControl, object data)
        {
            IList list = itemsControl.ItemsSource as IList;
            if (list != null) list.Remove(data); else itemsControl.Items.Remove(data);
        }
    }
}
