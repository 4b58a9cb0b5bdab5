/*
 * Extension helpers for WPF element trees. Depth-first searches find the first logical or visual
 * descendant of a type, optionally with a given Name. Upward walks climb visual, logical or mixed
 * parent chains. Two helpers wrap an element's content in a new element or splice a new element
 * between an element and its parent. DataGrid lookups scroll a row into view and retry when
 * virtualization has not yet created its container. The private per-container InsertChild
 * overloads, GetParentObject and HasMatchingName serve the public methods, and the obsolete
 * searches are still called by the DataGrid lookups.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TorleTix.UI.Extensions;

public static partial class VisualTreeHelpers
{
    #region GetLogicalChild

    /// <summary>
    /// Gets the specified dependency object's logical descendent that inherits from the specified type, if present.
    /// </summary>
    /// <param name="dependencyObject"></param>
    /// <returns></returns>
    public static FrameworkElement GetLogicalChild(this DependencyObject dependencyObject, string name)
    {
        // Returns null when no FrameworkElement with that name is found, despite the non-nullable
        // return type.
        return dependencyObject.GetLogicalChild<FrameworkElement>(name);
    }

    /// <summary>
    /// Gets the specified dependency object's logical descendent that inherits from the specified type, if present.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="dependencyObject"></param>
    /// <returns></returns>
    public static T? GetLogicalChild<T>(this DependencyObject dependencyObject)
    {
        // Pre-order depth-first: each child is tested before its own subtree, so the first match
        // in tree order wins. Logical children can be plain objects such as strings; these can
        // match T but are not descended into.
        foreach (var item in LogicalTreeHelper.GetChildren(dependencyObject))
        {
            if (item is T logical)
                return logical;

            if (item is DependencyObject descendent && GetLogicalChild<T>(descendent) is { } targetChild)
                return targetChild;
        }

        return default;
    }

    /// <summary>
    /// Gets the specified dependency object's logical descendent that inherits from the specified type and has the specified name, if present.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="dependencyObject"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static T? GetLogicalChild<T>(this DependencyObject dependencyObject, string name)
        where T : FrameworkElement
    {
        foreach (var item in LogicalTreeHelper.GetChildren(dependencyObject))
        {
            var child = item as T;

            // The name comparison is exact and case-sensitive.
            if (child is not null && child.Name == name)
                return child;

            if (item is DependencyObject descendent && GetLogicalChild<T>(descendent, name) is { } target)
                return target;
        }

        return default;
    }

    #endregion

    #region GetVisualChild

    /// <summary>
    /// Gets the specified dependency object's visual descendent that inherits from the specified type and has the specified name, if present.
    /// </summary>
    /// <param name="dependencyObject"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static FrameworkElement? GetVisualChild(this DependencyObject dependencyObject, string name)
    {
        return dependencyObject.GetVisualChild<FrameworkElement>(name);
    }

    /// <summary>
    /// Gets the specified dependency object's visual descendent that inherits from the specified type and has the specified name, if present.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="dependencyObject"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static T? GetVisualChild<T>(this DependencyObject dependencyObject, string name)
        where T : FrameworkElement
    {
        // Only walks visual children, so elements inside control templates are reachable only once
        // those templates have been applied.
        var childCount = VisualTreeHelper.GetChildrenCount(dependencyObject);

        for (var i = 0; i < childCount; i++)
        {
            var childVisual = VisualTreeHelper.GetChild(dependencyObject, i);

            if (childVisual is T child && child.Name == name)
                return child;

            // Recurses into every child, matched or not, so a deeper element with the right name
            // is found even under a same-typed element whose name differs.
            if (GetVisualChild<T>(childVisual, name) is { } target)
                return target;
        }

        return default;
    }

    #endregion

    #region InsertChild AddChild

    /// <summary>
    /// 在UIElement中插入新的控件，针对Panel,ContentControl,Popup等特殊处理
    /// </summary>
    /// <param name="uiElement"></param>
    /// <param name="insertedItem"></param>
    public static void InsertChild(this UIElement uiElement, UIElement insertedItem)
    {
        // For a Panel, the new element is put first among the children. For the single-child
        // hosts, the new element takes the old child's place and the old child moves inside it.
        // Any other element type is left unchanged.
        switch (uiElement)
        {
            case Panel panel:
                panel.InsertChild(insertedItem);
                break;

            case ContentControl contentControl:
                contentControl.InsertChild(insertedItem);
                break;

            case Decorator decorator:
                decorator.InsertChild(insertedItem);
                break;

            case System.Windows.Controls.Primitives.Popup popup:
                popup.InsertChild(insertedItem);
                break;
        }
    }

    /// <summary>
    /// 在UIElement中添加新的控件，针对Panel,ContentControl,Popup等特殊处理
    /// </summary>
    /// <param name="uiElement"></param>
    /// <param name="child"></param>
    public static void AddChild(this UIElement uiElement, object child)
    {
        // A UIElement child goes into a Panel, ContentControl, Decorator or Popup. Any other child,
        // null included, goes only into a ContentControl. Every other pairing does nothing.
        if (child is UIElement childElement)
            switch (uiElement)
            {
                case Panel childrenPanel:
                    childrenPanel.Children.Add(childElement);
                    break;

                case ContentControl contentControl:
                    contentControl.Content = childElement;
                    break;

                case Decorator decorator:
                    decorator.Child = childElement;
                    break;

                case System.Windows.Controls.Primitives.Popup popup:
                    popup.Child = childElement;
                    break;
            }
        else
            switch (uiElement)
            {
                case ContentControl contentControl:
                    contentControl.Content = child;
                    break;
            }
    }

    /// <summary>
    /// 在Panel中插入新的控件，Panel不存在增加操作
    /// </summary>
    /// <param name="panel"></param>
    /// <param name="insertedItem"></param>
    private static void InsertChild(this Panel panel, UIElement insertedItem)
    {
        // Index 0 makes it the first child, so it lays out first and, at equal ZIndex, draws
        // beneath its siblings.
        panel.Children.Insert(0, insertedItem);
    }

    /// <summary>
    /// 在ContentControl中插入新的控件
    /// </summary>
    /// <param name="contentControl"></param>
    /// <param name="insertedItem"></param>
    private static void InsertChild(this ContentControl contentControl, UIElement insertedItem)
    {
        // The old content is detached by assigning the new element first. A WPF element can have
        // only one logical parent, so adding it to insertedItem while it still belonged to
        // contentControl would throw.
        var originElement = contentControl.Content;
        contentControl.Content = insertedItem;
        // The old content survives only if insertedItem is a container that AddChild handles.
        // Non-UIElement content, such as a string, is kept only when insertedItem is a
        // ContentControl; otherwise it is dropped.
        insertedItem.AddChild(originElement);
    }

    /// <summary>
    /// 在Decorator中插入新的控件
    /// </summary>
    /// <param name="decorator"></param>
    /// <param name="insertedItem"></param>
    private static void InsertChild(this Decorator decorator, UIElement insertedItem)
    {
        var originElement = decorator.Child;
        // Same order as the ContentControl case: free the old child before re-parenting it under
        // insertedItem.
        decorator.Child = insertedItem;
        insertedItem.AddChild(originElement);
    }

    /// <summary>
    /// 在Popup中插入新的控件
    /// </summary>
    /// <param name="popup"></param>
    /// <param name="insertedItem"></param>
    private static void InsertChild(this Popup popup, UIElement insertedItem)
    {
        var originElement = popup.Child;
        // Same order as the ContentControl case: free the old child before re-parenting it under
        // insertedItem.
        popup.Child = insertedItem;
        insertedItem.AddChild(originElement);
    }

    #endregion

    #region GetFirstVisualChild GetCurrentCell 取GridCell 的方法

    /// <summary>
    /// The get child.
    /// </summary>
    /// <param name="parent">
    /// The parent.
    /// </param>
    /// <typeparam name="T">T 类型
    /// </typeparam>
    /// <returns>
    /// The <see cref="T"/>.
    /// </returns>
    [Obsolete]
    public static T? GetChild<T>(this DependencyObject parent)
        where T : DependencyObject
    {
        // Depth-first, returning the first visual descendant of type T; the result is the same as
        // the first GetFirstVisualChild overload.
        var child = default(T);

        var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
        for (var i = 0; i < childrenCount; i++)
        {
            var currentChild = VisualTreeHelper.GetChild(parent, i);
            if (currentChild is T)
            {
                child = (T)currentChild;
                break;
            }

            // The break on a non-null result keeps a later sibling's miss from overwriting a match
            // already found.
            child = GetChild<T>(currentChild);
            if (child != null)
                break;
        }

        return child;
    }

    [Obsolete]
    public static T? GetFirstVisualChild<T>(this DependencyObject obj) where T : DependencyObject
    {
        int numVisuals = VisualTreeHelper.GetChildrenCount(obj);
        for (int i = 0; i < numVisuals; i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(obj, i);
            if (child is T match)
                return match;

            if (GetFirstVisualChild<T>(child) is { } targetChild)
                return targetChild;
        }

        return default;
    }

    [Obsolete]
    public static T? GetFirstVisualChild<T>(this DependencyObject parent, string childName) where T : DependencyObject
    {
        int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < numVisuals; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            // A T that is not a FrameworkElement matches only when childName is null, because the
            // conditional access then yields null on both sides.
            if (child is T match && (child as FrameworkElement)?.Name == childName)
                return match;

            if (GetFirstVisualChild<T>(child, childName) is { } targetChild)
                return targetChild;
        }

        return default;
    }


    /// <summary>
    /// 获取当前的 GridCell
    /// </summary>
    /// <param name="dataGrid"></param>
    /// <param name="dataGridCellInfo"></param>
    /// <returns></returns>
    public static DataGridCell GetCurrentCell(this DataGrid dataGrid, DataGridCellInfo dataGridCellInfo)
    {
        // A default or unset DataGridCellInfo gives null straight away.
        if (!dataGridCellInfo.IsValid)
            return null;

        // ContainerFromItem yields null for a row whose container has not been generated because
        // of virtualization, so the grid scrolls to it and asks again. The second lookup can still
        // be null, which is handled below.
        var dataGridRow =
            (DataGridRow)dataGrid.ItemContainerGenerator.
                ContainerFromItem(dataGridCellInfo.Item);

        if (dataGridRow == null)
        {
            dataGrid.ScrollIntoView(dataGridCellInfo.Item);
            dataGridRow =
                (DataGridRow)dataGrid.ItemContainerGenerator.
                    ContainerFromItem(dataGridCellInfo.Item);
        }

        // The cells presenter sits inside the row's template, so it is found by a visual search of
        // the row.
        DataGridCellsPresenter dataGridCellsPresenter = dataGridRow != null ? dataGridRow.GetChild<DataGridCellsPresenter>() : null;

        if (dataGridCellsPresenter == null)
            return null;

        // IndexOf gives the column's position in dataGrid.Columns, and that index is used to ask
        // the presenter for the cell container. A column not in this grid gives -1 and therefore
        // null.
        int columnIndex = dataGrid.Columns.IndexOf(dataGridCellInfo.Column);

        if (columnIndex < 0)
            return null;

        // The result can be null when the cell's container has not been generated.
        var cell = (DataGridCell)dataGridCellsPresenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);

        return cell;
    }

    /// <summary>
    /// 获取CELL
    /// </summary>
    /// <param name="grid"></param>
    /// <param name="row">行</param>
    /// <param name="columnIndex">跟引</param>
    /// <returns></returns>
    public static DataGridCell? GetCell(this DataGrid grid, DataGridRow row, int columnIndex)
    {
        // A null row or a missing presenter flows through as a null cell instead of throwing.
        var presenter = row != null ? row.GetFirstVisualChild<DataGridCellsPresenter>() : null;

        var cell = (DataGridCell)presenter?.ItemContainerGenerator.ContainerFromIndex(columnIndex);

        return cell;
    }

    /// <summary>
    /// 获取CELL
    /// </summary>
    /// <param name="grid"></param>
    /// <param name="rowIndex">行</param>
    /// <param name="columnIndex">跟引</param>
    /// <returns></returns>
    public static DataGridCell? GetCell(this DataGrid grid, int rowIndex, int columnIndex)
    {
        DataGridRow rowContainer = grid.GetRow(rowIndex);
        // GetRow can return null, in which case the cell is null too.
        return grid.GetCell(rowContainer, columnIndex);
    }

    /// <summary>
    /// 获取行
    /// </summary>
    /// <param name="grid"></param>
    /// <param name="rowIndex">行</param>
    /// <returns></returns>
    public static DataGridRow? GetRow(this DataGrid grid, int rowIndex)
    {
        // The first lookup is cheap and succeeds for rows that are already realised.
        var row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(rowIndex);
        if (row != null) return row;

        // Layout is brought up to date and the row scrolled into view before the second lookup.
        // rowIndex must be inside Items: an index with no container reaches grid.Items[rowIndex],
        // which throws when out of range.
        grid.UpdateLayout();
        grid.ScrollIntoView(grid.Items[rowIndex]);
        row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(rowIndex);

        return row;
    }

    #endregion

    #region GetItemsPresenter

    /// <summary>
    /// 检查当前ItemsControl集合中是否存在任意的一个控件，包括非渲染状态的控件。
    /// </summary>
    /// <param name="itemsControl"></param>
    /// <returns></returns>
    public static bool IsAnyOneVisible(this ItemsControl itemsControl)
    {
        for (int idx = 0; idx < itemsControl.Items.Count; idx++)
        {
            // Items whose container was never generated give null and are skipped. A container
            // counts only when it is a FrameworkElement that is visible and has a non-zero
            // ActualHeight.
            var container = itemsControl.ItemContainerGenerator.ContainerFromIndex(idx);

            if (container is FrameworkElement { IsVisible: true, ActualHeight: > 0 })
                return true;
        }

        return false;
    }

    /// <summary>
    /// 对目标UIElement的ItemsPresenter进行查找，ComboBox特殊处理
    /// </summary>
    /// <param name="uiElement"></param>
    /// <returns></returns>
    public static ItemsPresenter? GetItemsPresenter(this UIElement uiElement)
    {
        // A ComboBox's items live inside its Popup, whose content is a separate visual tree not
        // reachable from the ComboBox. Every other element is searched visually for a descendant
        // ItemsPresenter. That call has a type argument but no name argument, so it binds to the
        // logical-tree GetLogicalChild<T>(DependencyObject) rather than to a visual search.
        return uiElement is ComboBox comboBox ? comboBox.GetItemsPresenter() : uiElement.GetVisualChild<ItemsPresenter>();
    }

    /// <summary>
    /// ComboBox的ItemsPresenter在ComboBox.Template/Popup/ItemsPresenter中，与其他的不一样
    /// </summary>
    /// <param name="comboBox"></param>
    /// <returns></returns>
    private static ItemsPresenter? GetItemsPresenter(this ComboBox comboBox)
    {
        // Finds the template part named "PART_Popup" and searches its logical subtree. If the
        // template has no such part, the result is null.
        return ((Popup)comboBox.Template.FindName("PART_Popup", comboBox))?.GetLogicalChild<ItemsPresenter>();
    }

    #endregion

    #region GetVisualParent GetLogicalParent 查找父类

    /// <summary>
    /// 通过 VisualTree, 逻辑树, 遍历寻找源的类型父类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="child"></param>
    /// <returns></returns>
    public static T? GetParent<T>(this DependencyObject child)
        where T : DependencyObject
    {
        // Each step prefers the visual parent and falls back to the logical parent, so the walk
        // can continue where the visual chain ends but a logical parent exists. The starting
        // object must be a 2D Visual.
        if (child is not Visual)
            return default;

        var parentObject = child.GetParentObject();

        while (parentObject != null)
        {
            if (parentObject is T result)
                return result;

            parentObject = parentObject.GetParentObject();
        }

        return default;
    }

    /// <summary>
    /// 根据依赖对象查找可视父类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="child"></param>
    /// <returns></returns>
    public static T? GetVisualParent<T>(this DependencyObject child)
        where T : DependencyObject
    {
        // Unlike the named overload, a Visual3D start returns null here.
        if (child is not Visual)
            return default;

        var parentObject = VisualTreeHelper.GetParent(child);

        while (parentObject != null)
        {
            if (parentObject is T result)
                return result;

            parentObject = VisualTreeHelper.GetParent(parentObject);
        }

        return default;
    }

    /// <summary>
    /// 根据依赖对象查找可视父类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="child"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static T? GetVisualParent<T>(this DependencyObject child, string name)
        where T : DependencyObject
    {
        if (child is not Visual and not Visual3D)
            return default;

        var parentObject = VisualTreeHelper.GetParent(child);

        while (parentObject != null)
        {
            // A blank or whitespace name matches any T, so passing "" behaves like the unnamed
            // overload, except that a Visual3D start is accepted.
            if (parentObject is T result && parentObject.HasMatchingName(name))
                return result;

            parentObject = VisualTreeHelper.GetParent(parentObject);
        }

        return default;
    }

    /// <summary>
    /// 根据依赖对象查找逻辑父类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="child"></param>
    /// <returns></returns>
    public static T? GetLogicalParent<T>(this DependencyObject child)
        where T : DependencyObject
    {
        // No Visual check is made, so the walk can start from content elements that live only in
        // the logical tree.
        var parentObject = LogicalTreeHelper.GetParent(child);

        while (parentObject != null)
        {
            if (parentObject is T result)
                return result;

            parentObject = LogicalTreeHelper.GetParent(parentObject);
        }

        return default;
    }

    /// <summary>
    /// 根据依赖对象查找逻辑父类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="child"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static T? GetLogicalParent<T>(this DependencyObject child, string name)
        where T : DependencyObject
    {
        var parentObject = LogicalTreeHelper.GetParent(child);

        while (parentObject != null)
        {
            if (parentObject is T result && parentObject.HasMatchingName(name))
                return result;

            parentObject = LogicalTreeHelper.GetParent(parentObject);
        }

        return default;
    }

    /// <summary>
    /// 在FrameworkElement的Parent中插入新的控件
    /// </summary>
    /// <param name="frameworkElement"></param>
    /// <param name="insertedItem"></param>
    public static void InsertParent(this FrameworkElement frameworkElement, UIElement insertedItem)
    {
        // The order of the three steps matters: the element is detached first because it can have
        // only one parent, then insertedItem takes its place, then the element goes inside
        // insertedItem. In a Panel, insertedItem is appended at the end, so a middle child of a
        // StackPanel ends up last. With no parent, only the third step has an effect.
        var parentObj = frameworkElement.Parent;

        switch (parentObj)
        {
            case Panel panel:
                panel.Children.Remove(frameworkElement);
                break;
            case ContentControl contentControl:
                contentControl.Content = null;
                break;
            case Decorator decorator:
                decorator.Child = null;
                break;
            case System.Windows.Controls.Primitives.Popup popup:
                popup.Child = null;
                break;
        }

        switch (parentObj)
        {
            case Panel panel:
                panel.Children.Add(insertedItem);
                break;
            case ContentControl contentControl:
                contentControl.Content = insertedItem;
                break;
            case Decorator decorator:
                decorator.Child = insertedItem;
                break;
            case System.Windows.Controls.Primitives.Popup popup:
                popup.Child = insertedItem;
                break;
        }

        // If insertedItem is none of these container types, frameworkElement is left out of the
        // tree.
        switch (insertedItem)
        {
            case Panel panel:
                panel.Children.Add(frameworkElement);
                break;
            case ContentControl contentControl:
                contentControl.Content = frameworkElement;
                break;
            case Decorator decorator:
                decorator.Child = frameworkElement;
                break;
            case System.Windows.Controls.Primitives.Popup popup:
                popup.Child = frameworkElement;
                break;
        }
    }

    /// <summary>
    /// 返回显示树和逻辑树的父对象，如果找到的父对象为null，则返回逻辑父对象。 
    /// 这是一个简短的方法，用来处理窗口，该窗口是它们自己的父窗口的一部分 如果父类是空的，看看它是否是一个逻辑父类
    /// </summary>
    /// <param name="child"></param>
    /// <returns></returns>
    private static DependencyObject? GetParentObject(this DependencyObject child)
    {
        if (child == null)
            return null;

        // Objects that are neither Visual nor Visual3D use their logical parent only. Visual
        // objects use their visual parent and fall back to the logical parent when it is null.
        return child is not Visual && child is not Visual3D ?
            LogicalTreeHelper.GetParent(child) :
            VisualTreeHelper.GetParent(child) ??
            LogicalTreeHelper.GetParent(child);
    }

    /// <summary>
    /// 基于IName匹配判断
    /// </summary>
    /// <param name="element"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    private static bool HasMatchingName(this DependencyObject element, string name)
    {
        // A blank name matches any element. Otherwise only a FrameworkElement or
        // FrameworkContentElement whose Name equals it exactly can match.
        return string.IsNullOrWhiteSpace(name) ||
               element switch
               {
                   FrameworkElement fElement when fElement.Name == name => true,
                   FrameworkContentElement fcElement when fcElement.Name == name => true,
                   _ => false
               };
    }

    #endregion
}
