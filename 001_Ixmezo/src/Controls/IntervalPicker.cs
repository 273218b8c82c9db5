/*
 * Shows a scrollable, wrapping strip of numbers from MinimumValue to MaximumValue in steps of
 * Interval, and reports the one at the centre as PickedNumber. BindNumbers measures one sample
 * item, builds the number array and lays out IntervalPickerItem controls on a Canvas inside a
 * ViewportControl, centred on the canvas origin. As the viewport scrolls, OnViewPortChanged
 * recycles items from one end of the list to the other and marks the centre item as selected. When
 * the manipulation goes idle, a storyboard on private offset properties slides the selected item
 * to the middle. Changes to the public properties, a resize and template application all rebuild
 * the strip through BindNumbers, while internalSetFlag keeps the control's own PickedNumber writes
 * from doing so.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Ixmezo.Controls
    {
    public class IntervalPicker : Control
        {
        /// <summary>
        /// Gap between neighbouring items; every layout and scroll step along the axis is the item
        /// size plus this value, so a 48-wide item gives a step of 60.
        /// </summary>
        public const double ItemMargin = 12;

        public const string ItemTag = "NumberControl";

        /// <summary>
        /// The default 0 is not on the default 5..60 grid; BindNumbers snaps it to the number
        /// actually shown, here 5, through GetIndexOfNumber.
        /// </summary>
        public static readonly DependencyProperty PickedNumberProperty = DependencyProperty.Register(
            "PickedNumber",
            typeof (Int32),
            typeof (IntervalPicker),
            new PropertyMetadata(0, OnPickedNumberChanged));

        /// <summary>
        /// Must be positive: BindNumbers steps from MinimumValue by this amount until it passes
        /// MaximumValue, so the defaults 5, 60 and 5 give the 12 numbers 5, 10, ..., 60.
        /// </summary>
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval",
            typeof (Int32),
            typeof (IntervalPicker),
            new PropertyMetadata(5, OnIntervalChanged));

        public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.Register("MaximumValue",
            typeof (Int32),
            typeof (IntervalPicker),
            new PropertyMetadata(60, OnMaximumValueChanged));

        /// <summary>
        /// Both bounds are inclusive, and MinimumValue is also the base from which GetIndexOfNumber
        /// counts steps; BindNumbers needs at least one number, so it must not exceed MaximumValue.
        /// </summary>
        public static readonly DependencyProperty MinimumValueProperty = DependencyProperty.Register("MinimumValue",
            typeof (Int32),
            typeof (IntervalPicker),
            new PropertyMetadata(5, OnMinimumValueChanged));

        /// <summary>
        /// Applied to every item made by GetContentControl, including the sample used to measure
        /// item size, so it decides the spacing as well as the look.
        /// </summary>
        public static readonly DependencyProperty ItemStyleProperty = DependencyProperty.Register("ItemStyle",
            typeof (Style),
            typeof (IntervalPicker),
            new PropertyMetadata(null, OnItemStyleChanged));

        /// <summary>
        /// Animation target only: the slide storyboard animates this value and
        /// OnViewPortOffsetXChanged turns each new value into a SetViewportOrigin call.
        /// </summary>
        private static readonly DependencyProperty ViewPortOffsetXProperty = DependencyProperty.Register(
            "ViewPortOffsetX",
            typeof (Double),
            typeof (IntervalPicker),
            new PropertyMetadata(0.0, OnViewPortOffsetXChanged));

        /// <summary>
        /// Vertical counterpart of ViewPortOffsetXProperty, used when Orientation is Vertical.
        /// </summary>
        private static readonly DependencyProperty ViewPortOffsetYProperty = DependencyProperty.Register(
            "ViewPortOffsetY",
            typeof (Double),
            typeof (IntervalPicker),
            new PropertyMetadata(0.0, OnViewPortOffsetYChanged));

        /// <summary>
        /// True while the viewport is in any state other than Idle; each item created with
        /// bindScrolling binds its IsShown to this value.
        /// </summary>
        private static readonly DependencyProperty IsScrollingProperty = DependencyProperty.Register("IsScrolling",
            typeof (Boolean),
            typeof (IntervalPicker),
            new PropertyMetadata(false));

        /// <summary>
        /// Decides the scroll axis, the manipulation lock mode, and which viewport dimension
        /// BindNumbers fixes to one item.
        /// </summary>
        private static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
            typeof (Orientation),
            typeof (IntervalPicker),
            new PropertyMetadata(Orientation.Horizontal, OnOrientationChanged));

        /// <summary>
        /// Live items ordered by position along the axis, from furthest back to furthest forward;
        /// the centre-index lookups rely on index Count/2 being the item BindNumbers placed at the
        /// origin, and recycling keeps the order by moving items between the two ends.
        /// </summary>
        private readonly List<IntervalPickerItem> numberControls;

        /// <summary>
        /// Centre of this control in its own coordinates, used as the hit-test point when the
        /// computed centre index falls outside the list.
        /// </summary>
        private Point viewportSelectionPoint;
        /// <summary>
        /// Desired size of the measured sample item; every position and step is derived from it.
        /// </summary>
        private Size itemSize;

        private Canvas numbersCanvas;

        /// <summary>
        /// Every number the picker can show, in ascending order; next and previous indices wrap at
        /// both ends.
        /// </summary>
        private int[] numbers;

        private Storyboard slideAnimation;

        private ViewportControl viewPort;

        /// <summary>
        /// Scroll distance along the axis not yet compensated by recycling; positive when the
        /// viewport coordinate has fallen since items were last moved.
        /// </summary>
        private double shuffleDeviation = 0;
        /// <summary>
        /// Viewport coordinate on the scroll axis at the previous ViewportChanged or rebuild, the
        /// base for the next delta.
        /// </summary>
        private double lastAxis;
        /// <summary>
        /// Set around the control's own writes to PickedNumber so OnPickedNumberChanged does not
        /// rebuild the items in the middle of a scroll.
        /// </summary>
        private bool internalSetFlag;
        /// <summary>
        /// Backing field of SelectedControl; write through the property so IsActive stays in step.
        /// </summary>
        private IntervalPickerItem currentlySelectedControl;

        public IntervalPicker()
            {
            // Selects the default style keyed on this type, which is expected to supply the
            // template parts Viewport and NumbersCanvas.
            this.DefaultStyleKey = typeof (IntervalPicker);

            this.numberControls = new List<IntervalPickerItem>();

            // A resize changes how many items fit and where the selection point lies, so the strip
            // is rebuilt.
            this.SizeChanged += this.OnIntervalPickerSizeChanged;
            // Forces the template to apply once the control is loaded, which runs OnApplyTemplate
            // and the first full BindNumbers.
            this.Loaded += this.OnIntervalPickerLoaded;
            }

        public Orientation Orientation
            {
            get
                {
                return (Orientation) this.GetValue(OrientationProperty);
                }
            set
                {
                this.SetValue(OrientationProperty, value);
                }
            }

        public Style ItemStyle
            {
            get
                {
                return (Style) this.GetValue(ItemStyleProperty);
                }
            set
                {
                this.SetValue(ItemStyleProperty, value);
                }
            }

        public Int32 MinimumValue
            {
            get
                {
                return (Int32) this.GetValue(MinimumValueProperty);
                }
            set
                {
                this.SetValue(MinimumValueProperty, value);
                }
            }

        public Int32 MaximumValue
            {
            get
                {
                return (Int32) this.GetValue(MaximumValueProperty);
                }
            set
                {
                this.SetValue(MaximumValueProperty, value);
                }
            }

        public Int32 PickedNumber
            {
            get
                {
                return (Int32) this.GetValue(PickedNumberProperty);
                }
            set
                {
                this.SetValue(PickedNumberProperty, value);
                }
            }

        public Int32 Interval
            {
            get
                {
                return (Int32) this.GetValue(IntervalProperty);
                }
            set
                {
                this.SetValue(IntervalProperty, value);
                }
            }

        /// <summary>
        /// Keeps at most one item active: the old item's IsActive is cleared before the new one's
        /// is set, and assigning the same item again does nothing.
        /// </summary>
        private IntervalPickerItem SelectedControl
            {
            get
                {
                return this.currentlySelectedControl;
                }
            set
                {
                if (this.currentlySelectedControl != value)
                    {
                    if (this.currentlySelectedControl != null)
                        {
                        this.currentlySelectedControl.IsActive = false;
                        }
                    this.currentlySelectedControl = value;
                    if (this.currentlySelectedControl != null)
                        {
                        this.currentlySelectedControl.IsActive = true;
                        }
                    }
                }
            }

        private Boolean IsScrolling
            {
            get
                {
                return (Boolean) this.GetValue(IsScrollingProperty);
                }
            set
                {
                this.SetValue(IsScrollingProperty, value);
                }
            }

        /// <summary>
        /// If either template part is missing, BindNumbers returns early and no items are created.
        /// </summary>
        public override void OnApplyTemplate()
            {
            base.OnApplyTemplate();

            this.viewPort = this.GetTemplateChild("Viewport") as ViewportControl;
            this.numbersCanvas = this.GetTemplateChild("NumbersCanvas") as Canvas;

            if (this.viewPort != null)
                {
                this.viewPort.ViewportChanged += this.OnViewPortChanged;
                this.viewPort.ManipulationStateChanged += this.OnViewPortManipulationStateChanged;
                }

            this.BindNumbers();
            }

        /// <summary>
        /// Orientation decides the axis, lock mode and every position, so a change needs a full
        /// rebuild.
        /// </summary>
        private static void OnOrientationChanged(DependencyObject owner, DependencyPropertyChangedEventArgs args)
            {
            var control = (IntervalPicker) owner;
            control.BindNumbers();
            }

        private static void OnViewPortOffsetXChanged(DependencyObject owner, DependencyPropertyChangedEventArgs args)
            {
            var control = (IntervalPicker) owner;
            var offset = (Double) args.NewValue;
            // A value of exactly 0 is not applied, and the origin's Y is set to 0 along with the
            // new X.
            if (control.viewPort != null && offset != 0)
                {
                control.viewPort.SetViewportOrigin(new Point(offset, 0));
                }
            }

        private static void OnViewPortOffsetYChanged(DependencyObject owner, DependencyPropertyChangedEventArgs args)
            {
            var control = (IntervalPicker) owner;
            var offset = (Double) args.NewValue;
            if (control.viewPort != null && offset != 0)
                {
                control.viewPort.SetViewportOrigin(new Point(0, offset));
                }
            }

        /// <summary>
        /// An outside write rebuilds the strip around the new value, which BindNumbers then snaps
        /// onto the number grid.
        /// </summary>
        private static void OnPickedNumberChanged(DependencyObject owner, DependencyPropertyChangedEventArgs args)
            {
            var control = (IntervalPicker) owner;
            if (!control.internalSetFlag)
                {
                control.BindNumbers();
                }
            }

        private static void OnItemStyleChanged(DependencyObject owner, DependencyPropertyChangedEventArgs args)
            {
            var control = (IntervalPicker) owner;
            control.BindNumbers();
            }

        private static void OnIntervalChanged(DependencyObject owner, DependencyPropertyChangedEventArgs args)
            {
            var control = (IntervalPicker) owner;
            control.BindNumbers();
            }

        private static void OnMaximumValueChanged(DependencyObject owner, DependencyPropertyChangedEventArgs args)
            {
            var control = (IntervalPicker) owner;
            control.BindNumbers();
            }

        private static void OnMinimumValueChanged(DependencyObject owner, DependencyPropertyChangedEventArgs args)
            {
            var control = (IntervalPicker) owner;
            control.BindNumbers();
            }

        private void OnIntervalPickerSizeChanged(object sender, SizeChangedEventArgs e)
            {
            this.BindNumbers();
            }

        /// <summary>
        /// Snaps the selection to the middle once the viewport goes idle. Any other state marks
        /// scrolling and cancels a running slide, detaching its handler first so that storyboard
        /// can no longer clear IsScrolling. SelectedControl is dereferenced in the idle branch, so
        /// BindNumbers must already have run.
        /// </summary>
        private void OnViewPortManipulationStateChanged(object sender, ManipulationStateChangedEventArgs e)
            {
            if (this.viewPort.ManipulationState == ManipulationState.Idle)
                {
                // Get position of center element
                var translate = this.SelectedControl.TransformToVisual(this);
                var point = translate.Transform(new Point(0, 0));

                Double delta = 0;
                Double pointDelta = 0;
                Double oldAxis = 0;
                Double newAxis = 0;
                switch (this.Orientation)
                    {
                    case Orientation.Horizontal:
                        // delta is where the item's left edge must sit to be centred; e.g.
                        // viewport 480 wide and item 48 wide give 216, so an item found at X 240
                        // gives pointDelta 24 and the origin slides from X to X + 24.
                        delta = this.viewPort.ActualWidth/2 - this.SelectedControl.ActualWidth/2;
                        pointDelta = point.X - delta;
                        oldAxis = this.viewPort.Viewport.X;
                        newAxis = this.viewPort.Viewport.X + pointDelta;
                        break;
                    case Orientation.Vertical:
                        delta = this.viewPort.ActualHeight/2 - this.SelectedControl.ActualHeight/2;
                        pointDelta = point.Y - delta;
                        oldAxis = this.viewPort.Viewport.Y;
                        newAxis = this.viewPort.Viewport.Y + pointDelta;
                        break;
                    }

                // A pointDelta of 0 means the item is already centred, so no animation runs and
                // scrolling ends at once.
                if (pointDelta != 0)
                    {
                    // Each slide starts from the viewport's current origin, so whatever the offset
                    // property held before does not matter.
                    this.slideAnimation = new Storyboard();
                    var da = new DoubleAnimation();
                    da.From = oldAxis;
                    da.To = newAxis;
                    da.Duration = TimeSpan.FromMilliseconds(300.0);
                    Storyboard.SetTarget(da, this);
                    switch (this.Orientation)
                        {
                        case Orientation.Horizontal:
                            Storyboard.SetTargetProperty(da, new PropertyPath(ViewPortOffsetXProperty));
                            break;
                        case Orientation.Vertical:
                            Storyboard.SetTargetProperty(da, new PropertyPath(ViewPortOffsetYProperty));
                            break;
                        }
                    this.slideAnimation.Children.Add(da);
                    this.slideAnimation.Completed += this.OnSlideAnimationCompleted;
                    this.slideAnimation.Begin();
                    }
                else
                    {
                    this.IsScrolling = false;
                    }
                }
            else
                {
                this.IsScrolling = true;
                if (this.slideAnimation != null)
                    {
                    this.slideAnimation.Completed -= this.OnSlideAnimationCompleted;
                    this.slideAnimation.Stop();
                    }
                }
            }

        /// <summary>
        /// Detaches and stops the finished storyboard; Storyboard.Stop returns the offset
        /// properties to their base value of 0, which their change callbacks skip, so the viewport
        /// stays where the slide ended.
        /// </summary>
        private void OnSlideAnimationCompleted(object sender, EventArgs e)
            {
            this.slideAnimation.Completed -= this.OnSlideAnimationCompleted;
            this.slideAnimation.Stop();

            this.IsScrolling = false;
            }

        /// <summary>
        /// Finds the list entry at the viewport position by counting item steps from the middle
        /// entry, whose Canvas position is known. E.g. step 60, middle item left -24 and Viewport.X
        /// 150: (150 - 12 + 24) / 60 = 2.7, rounding to 3, so the result is middle + 3. Under one
        /// step away returns the middle; the result may fall outside the list, which GetCenterItem
        /// handles.
        /// </summary>
        private Int32 GetHorizontalCenterItemIndex()
            {
            var viewportCenter = this.viewPort.Viewport.X - ItemMargin;
            var currentItemIndex = this.numberControls.Count/2;
            var currentItem = this.numberControls[currentItemIndex];
            var currentItemLeft = Canvas.GetLeft(currentItem);
            var difference = viewportCenter - currentItemLeft;
            var numberOfShifts = difference/(this.itemSize.Width + ItemMargin);
            if (Math.Abs(numberOfShifts) < 1)
                {
                return currentItemIndex;
                }
            var offset = (Int32) Math.Round(numberOfShifts, 0);
            return currentItemIndex + offset;
            }

        /// <summary>
        /// Vertical counterpart of GetHorizontalCenterItemIndex, measured from Viewport.Y without
        /// subtracting ItemMargin.
        /// </summary>
        private Int32 GetVerticalCenterItemIndex()
            {
            var viewportCenter = this.viewPort.Viewport.Y;
            var currentItemIndex = this.numberControls.Count/2;
            var currentItem = this.numberControls[currentItemIndex];
            var currentItemTop = Canvas.GetTop(currentItem);
            var difference = viewportCenter - currentItemTop;
            var numberOfShifts = difference/(this.itemSize.Height + ItemMargin);
            if (Math.Abs(numberOfShifts) < 1)
                {
                return currentItemIndex;
                }
            var offset = (Int32) Math.Round(numberOfShifts, 0);
            return currentItemIndex + offset;
            }

        /// <summary>
        /// Uses the index estimate when it lands inside the list; otherwise hit-tests the viewport
        /// at the control's centre, converted to root-visual coordinates, and returns the first
        /// item other than the current selection, or null when none is hit.
        /// </summary>
        private IntervalPickerItem GetCenterItem()
            {
            var index = 0;
            switch (this.Orientation)
                {
                case Orientation.Horizontal:
                    index = this.GetHorizontalCenterItemIndex();
                    break;
                case Orientation.Vertical:
                    index = this.GetVerticalCenterItemIndex();
                    break;
                }

            if (index < 0 || index >= this.numberControls.Count)
                {
                var hit = VisualTreeHelper.FindElementsInHostCoordinates(this.TransformToVisual(Application.Current.RootVisual).Transform(this.viewportSelectionPoint), this.viewPort);
                return hit.Where(el => el != this.SelectedControl && el is IntervalPickerItem).FirstOrDefault() as
                    IntervalPickerItem;
                }

            return this.numberControls[index];
            }

        /// <summary>
        /// Runs on every viewport move: accumulates the distance moved, recycles items so the strip
        /// keeps items ahead of the view, then updates the selection. lastAxis is read before and
        /// updated at the end, so each move is counted exactly once.
        /// </summary>
        private void OnViewPortChanged(object sender, ViewportChangedEventArgs e)
            {
            Double delta = 0;
            switch (this.Orientation)
                {
                case Orientation.Horizontal:
                    delta = this.lastAxis - this.viewPort.Viewport.X;
                    break;
                case Orientation.Vertical:
                    delta = this.lastAxis - this.viewPort.Viewport.Y;
                    break;
                }
            this.shuffleDeviation += delta;

            // The recycling step follows the item size along the scroll axis.
            var itemStep = this.Orientation == Orientation.Vertical ? this.itemSize.Height + ItemMargin : this.itemSize.Width + ItemMargin;

            // Items are recycled until less than one step of deviation is left, so a fast jump
            // recycles as many items as it moved past.
            while (Math.Abs(this.shuffleDeviation) > itemStep)
                {
                // E.g. step 60, lastAxis 100 and new X 30: delta 70 moves one item from the back
                // of the list to the front and leaves 10 of deviation.
                if (this.shuffleDeviation > 0)
                    {
                    this.shuffleDeviation -= itemStep;
                    this.MoveLastControlToFirst();
                    }
                else
                    {
                    this.shuffleDeviation += itemStep;
                    this.MoveFirstControlToLast();
                    }
                }

            // GetCenterItem indexes numberControls, so the lookup is skipped while the list is
            // empty.
            if (this.numberControls.Count > 0)
                {
                var ctrl = this.GetCenterItem();

                // Only a change of centre item updates PickedNumber and IsActive; small moves
                // within the same item change nothing.
                if (ctrl != null && ctrl != this.SelectedControl)
                    {
                    this.internalSetFlag = true;
                    this.PickedNumber = ctrl.Number;
                    this.internalSetFlag = false;
                    this.SelectedControl = ctrl;
                    }
                }
            switch (this.Orientation)
                {
                case Orientation.Horizontal:
                    this.lastAxis = this.viewPort.Viewport.X;
                    break;
                case Orientation.Vertical:
                    this.lastAxis = this.viewPort.Viewport.Y;
                    break;
                }
            }

        /// <summary>
        /// Rebuilds the whole strip from scratch. Returns early until both template parts exist and
        /// the control has a non-zero size, since item counts and the selection point depend on
        /// that size.
        /// </summary>
        private void BindNumbers()
            {
            if (this.viewPort == null || this.numbersCanvas == null || this.ActualHeight == 0 || this.ActualWidth == 0)
                {
                return;
                }

            this.numberControls.Clear();
            this.numbersCanvas.Children.Clear();

            // A sample item without the IsScrolling binding is parked at -1000, measured with
            // unbounded space, then removed; its desired size becomes itemSize for every later
            // position.
            var sampleControl = this.GetContentControl(1, false);
            switch (this.Orientation)
                {
                case Orientation.Horizontal:
                    this.viewPort.ManipulationLockMode = ManipulationLockMode.HorizontalOnly;
                    break;
                case Orientation.Vertical:
                    this.viewPort.ManipulationLockMode = ManipulationLockMode.VerticalOnly;
                    break;
                }

            Canvas.SetLeft(sampleControl, -1000);
            Canvas.SetTop(sampleControl, -1000);
            this.numbersCanvas.Children.Add(sampleControl);
            sampleControl.UpdateLayout();
            sampleControl.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

            this.itemSize = sampleControl.DesiredSize;

            this.numbersCanvas.Children.Remove(sampleControl);

            var numbersList = new List<Int32>();

            // Interval must be positive for this loop to end; min 5, max 60 and interval 5 yield
            // 12 numbers, and with max 62 the last is still 60.
            for (var i = this.MinimumValue; i <= this.MaximumValue; i += this.Interval)
                {
                numbersList.Add(i);
                }

            this.numbers = numbersList.ToArray();
            // Sets the viewport's size across the scroll axis to exactly one item.
            switch (this.Orientation)
                {
                case Orientation.Horizontal:
                    this.viewPort.Height = this.itemSize.Height;
                    break;
                case Orientation.Vertical:
                    this.viewPort.Width = this.itemSize.Width;
                    break;
                }
            // Three screens' worth of items: width 480 and step 60 give 8 per screen and 24 in
            // all, placed as 12 on each side of the centre item, so 25 items. Numbers repeat by
            // wrapping when there are fewer numbers than items.
            Int32 maximumRenderNumbers = 0;
            switch (this.Orientation)
                {
                case Orientation.Horizontal:
                    maximumRenderNumbers = (Int32) (this.ActualWidth/(this.itemSize.Width + ItemMargin));
                    break;
                case Orientation.Vertical:
                    maximumRenderNumbers = (Int32) (this.ActualHeight/(this.itemSize.Height + ItemMargin));
                    break;
                }
            maximumRenderNumbers *= 3;

            // Indexing numbers here needs at least one number; the picked number's item is centred
            // on the canvas origin.
            var pickedIndex = this.GetIndexOfNumber(this.PickedNumber);
            var centerItem = this.GetContentControl(this.numbers[pickedIndex]);
            Canvas.SetLeft(centerItem, -this.itemSize.Width/2);
            Canvas.SetTop(centerItem, -this.itemSize.Height/2);
            this.numberControls.Add(centerItem);

            var nextIndex = this.GetNextNumberIndex(pickedIndex);
            var prevIndex = this.GetPreviousNumberIndex(pickedIndex);
            for (var i = 1; i <= maximumRenderNumbers/2; i++)
                {
                var backItem = this.GetContentControl(this.numbers[prevIndex]);
                var frontItem = this.GetContentControl(this.numbers[nextIndex]);
                Double backOffset = 0;
                Double frontOffset = 0;
                switch (this.Orientation)
                    {
                    case Orientation.Horizontal:
                        backOffset = -this.itemSize.Width/2 - i*(this.itemSize.Width + ItemMargin);
                        frontOffset = -this.itemSize.Width/2 + i*(this.itemSize.Width + ItemMargin);
                        Canvas.SetLeft(backItem, backOffset);
                        Canvas.SetTop(backItem, -this.itemSize.Height/2);
                        Canvas.SetLeft(frontItem, frontOffset);
                        Canvas.SetTop(frontItem, -this.itemSize.Height/2);
                        break;
                    case Orientation.Vertical:
                        backOffset = -this.itemSize.Height/2 - i*(this.itemSize.Height + ItemMargin);
                        frontOffset = -this.itemSize.Height/2 + i*(this.itemSize.Height + ItemMargin);
                        Canvas.SetLeft(backItem, -this.itemSize.Width/2);
                        Canvas.SetTop(backItem, backOffset);
                        Canvas.SetLeft(frontItem, -this.itemSize.Width/2);
                        Canvas.SetTop(frontItem, frontOffset);
                        break;
                    }

                // Back items go to the list head and front items to its tail, so the list stays
                // ordered by position and the centre item ends at index Count/2.
                this.numberControls.Insert(0, backItem);
                this.numberControls.Add(frontItem);

                // Indices wrap, so with numbers 5..60 the item after 60 shows 5 again.
                nextIndex = this.GetNextNumberIndex(nextIndex);
                prevIndex = this.GetPreviousNumberIndex(prevIndex);
                }

            foreach (var control in this.numberControls)
                {
                this.numbersCanvas.Children.Add(control);
                }

            switch (this.Orientation)
                {
                case Orientation.Vertical:
                    this.lastAxis = this.viewPort.Viewport.Y;
                    break;
                case Orientation.Horizontal:
                    this.lastAxis = this.viewPort.Viewport.X;
                    break;
                }

            // The middle of this control, later used by GetCenterItem's hit test.
            this.viewportSelectionPoint = new Point(this.ActualWidth/2, this.ActualHeight/2);
            this.SelectedControl = centerItem;

            // Snaps PickedNumber to the number actually shown: with min 5 and interval 5, 0
            // becomes 5, 7 (off the grid) becomes 5 and 100 becomes 60.
            var changedIndex = this.GetIndexOfNumber(this.PickedNumber);
            if (this.numbers[changedIndex] != this.PickedNumber)
                {
                this.internalSetFlag = true;
                this.PickedNumber = this.numbers[changedIndex];
                this.internalSetFlag = false;
                }
            }

        private void OnIntervalPickerLoaded(object sender, RoutedEventArgs e)
            {
            this.ApplyTemplate();
            }

        /// <summary>
        /// Makes one item with the current ItemStyle and bitmap caching; bindScrolling false is
        /// used only for the measuring sample, which needs no IsShown binding.
        /// </summary>
        private IntervalPickerItem GetContentControl(Int32 number, Boolean bindScrolling = true)
            {
            var uiControl = new IntervalPickerItem();
            uiControl.Number = number;

            if (this.ItemStyle != null)
                {
                uiControl.Style = this.ItemStyle;
                }

            if (bindScrolling)
                {
                // The source is this control, so each item's IsShown follows IsScrolling.
                var isScrollingBinding = new System.Windows.Data.Binding("IsScrolling");
                isScrollingBinding.Source = this;
                uiControl.SetBinding(IntervalPickerItem.IsShownProperty, isScrollingBinding);
                }

            uiControl.CacheMode = new BitmapCache();
            uiControl.UpdateLayout();

            return uiControl;
            }

        /// <summary>
        /// A number that is not a whole number of steps from MinimumValue maps to index 0; other
        /// values are clamped to the array. Example: min 5, interval 5, number 20 gives index 3.
        /// </summary>
        private Int32 GetIndexOfNumber(Int32 number)
            {
            // The C# remainder keeps the sign of the left side, so an on-grid number below
            // MinimumValue passes here: 0 with min 5 gives -5 % 5 = 0 and index -1, clamped to 0.
            if ((number - this.MinimumValue)%this.Interval != 0)
                {
                return 0;
                }

            var result = (number - this.MinimumValue)/this.Interval;
            if (result < 0)
                {
                result = 0;
                }
            else if (result >= this.numbers.Length)
                {
                result = this.numbers.Length - 1;
                }
            return result;
            }

        /// <summary>
        /// Used when the view moves toward the end of the list: the front item takes the number
        /// after the last item's, wrapping, and is placed one step past it, so no control is
        /// created. E.g. step 60 and last item showing 60 at left 696: the front item becomes 5 at
        /// left 756.
        /// </summary>
        private void MoveFirstControlToLast()
            {
            var frontControl = this.numberControls[0];
            var backControl = this.numberControls[this.numberControls.Count - 1];

            var number = backControl.Number;
            var index = this.GetIndexOfNumber(number);
            var nextIndex = this.GetNextNumberIndex(index);
            frontControl.Number = this.numbers[nextIndex];

            this.numberControls.RemoveAt(0);
            this.numberControls.Add(frontControl);

            switch (this.Orientation)
                {
                case Orientation.Horizontal:
                    Canvas.SetLeft(frontControl, Canvas.GetLeft(backControl) + (this.itemSize.Width + ItemMargin));
                    break;
                case Orientation.Vertical:
                    Canvas.SetTop(frontControl, Canvas.GetTop(backControl) + (this.itemSize.Height + ItemMargin));
                    break;
                }
            }

        /// <summary>
        /// Mirror of MoveFirstControlToLast: the last item takes the number before the first
        /// item's, wrapping from 5 to 60, and is placed one step before it.
        /// </summary>
        private void MoveLastControlToFirst()
            {
            var backControl = this.numberControls[this.numberControls.Count - 1];
            var frontControl = this.numberControls[0];

            var number = frontControl.Number;
            var index = this.GetIndexOfNumber(number);
            var prevIndex = this.GetPreviousNumberIndex(index);

            backControl.Number = this.numbers[prevIndex];

            this.numberControls.RemoveAt(this.numberControls.Count - 1);
            this.numberControls.Insert(0, backControl);

            switch (this.Orientation)
                {
                case Orientation.Horizontal:
                    Canvas.SetLeft(backControl, Canvas.GetLeft(frontControl) - (this.itemSize.Width + ItemMargin));
                    break;
                case Orientation.Vertical:
                    Canvas.SetTop(backControl, Canvas.GetTop(frontControl) - (this.itemSize.Height + ItemMargin));
                    break;
                }
            }

        /// <summary>
        /// Wraps past the end to 0: with 12 numbers, index 11 gives 0.
        /// </summary>
        private Int32 GetNextNumberIndex(Int32 currentIndex)
            {
            var result = currentIndex + 1;

            if (result >= this.numbers.Length)
                {
                result = 0;
                }

            return result;
            }

        /// <summary>
        /// Wraps below 0 to the last index: with 12 numbers, index 0 gives 11.
        /// </summary>
        private Int32 GetPreviousNumberIndex(Int32 currentIndex)
            {
            var result = currentIndex - 1;

            if (result < 0)
                {
                result = this.numbers.Length - 1;
                }

            return result;
            }
        }
    }
