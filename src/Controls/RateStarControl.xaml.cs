/*
 * Draws a row of stars for a numeric rating. Every registered property change calls the same
 * rebuild. The rebuild clears LayoutRoot and creates one star per whole step from MinRate up to
 * MaxRate, each from the StarTemplate resource. Each star's first Rectangle is painted full, empty
 * or split, depending on where Rate falls. Rate defaults to -1, below the default MinRate of 0, so
 * no stars appear until a rate inside the range is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CyreZo.Controls
{
    public partial class RateStarControl : UserControl
    {
        public RateStarControl()
        {
            InitializeComponent();
        }

        // Update empty/full color
        private void _UpdateStars()
        {
            // Stars are rebuilt from scratch, so the old ones go first; an out-of-range Rate then
            // leaves the control empty instead of showing stale stars.
            LayoutRoot.Children.Clear();
            if (MinRate > Rate || MaxRate < Rate)  // bad case
                return;

            // One star per unit step, with an exclusive upper bound: MinRate 0 and MaxRate 5 give
            // i = 0..4, which is five stars. A fractional MinRate shifts every step, so 0.5 gives
            // 0.5, 1.5 ... 4.5.
            for (var i = MinRate; i < MaxRate; i++)
            {
                // The template is loaded again on each pass, so every star is a separate element
                // tree.
                DataTemplate tpl = this.Resources["StarTemplate"] as DataTemplate;
                FrameworkElement elem = tpl.LoadContent() as FrameworkElement;

                // Template bindings resolve against the control itself. StarMargin and StarImage
                // are read nowhere in this class and only trigger a rebuild, so any effect they
                // have comes through such bindings.
                elem.DataContext = this;

                // The predicate accepts anything, so the first Rectangle found in the star's tree
                // is the one painted.
                var star = elem.FindVisualChild<Rectangle>(x => true);
                // Take Rate 3.4 with range 0..5: i = 0, 1 and 2 are full because 3.4 > 2.99, i = 3
                // is split, and i = 4 is empty because 3.4 < 4. Rate 2.995 still fills the third
                // star.
                if (Rate > i + .99)
                {
                    star.Fill = new SolidColorBrush(FullColor);
                }
                else if (Rate < i)
                {
                    star.Fill = new SolidColorBrush(EmptyColor);
                }
                else
                {
                    var gradients = new GradientStopCollection();
                    // This is the filled fraction of this star: Rate 3.4 with i 3 gives 0.4. Rate
                    // equal to i gives 0, which leaves the star all EmptyColor.
                    var halfOffset = this.Rate - i;
                    gradients.Add(new GradientStop { Color = FullColor, Offset = 0 });
                    // Paired stops at the same offset switch colour sharply instead of blending:
                    // at 0.4 the left 40% is FullColor and the rest EmptyColor.
                    gradients.Add(new GradientStop { Color = FullColor, Offset = halfOffset });
                    gradients.Add(new GradientStop { Color = EmptyColor, Offset = halfOffset });
                    gradients.Add(new GradientStop { Color = EmptyColor, Offset = 1f });
                    var b = new LinearGradientBrush(gradients, 0);
                    // Start and end share one Y, so the split runs left to right in relative
                    // coordinates.
                    b.StartPoint = new Point(0, halfOffset);
                    b.EndPoint = new Point(1, halfOffset);
                    star.Fill = b;
                }
                LayoutRoot.Children.Add(elem);
            }
        }

        // min rate.
        public static readonly DependencyProperty MinRateProperty = DependencyProperty.Register("MinRate", typeof(double), typeof(RateStarControl), new PropertyMetadata(0.0, OnRateChanged));
        public double MinRate { get { return (double)GetValue(MinRateProperty); } set { SetValue(MinRateProperty, value); } }
        // max rate.
        public static readonly DependencyProperty MaxRateProperty = DependencyProperty.Register("MaxRate", typeof(double), typeof(RateStarControl), new PropertyMetadata(5.0, OnRateChanged));
        public double MaxRate { get { return (double)GetValue(MaxRateProperty); } set { SetValue(MaxRateProperty, value); } }

        // rate.
        public static readonly DependencyProperty RateProperty = DependencyProperty.Register("Rate", typeof(double), typeof(RateStarControl), new PropertyMetadata(-1.0, OnRateChanged));
        public double Rate { get { return (double)GetValue(RateProperty); } set { SetValue(RateProperty, value); } }
        /// <summary>
        /// MinRate, MaxRate and Rate all use this callback, so setting a new range rebuilds once
        /// per property, including with the intermediate values.
        /// </summary>
        public static void OnRateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = o as RateStarControl;
            if (ctrl != null)
                ctrl._UpdateStars();
        }

        // empty color
        public static readonly DependencyProperty EmptyColorProperty = DependencyProperty.Register("EmptyColor", typeof(Color), typeof(RateStarControl), new PropertyMetadata(Colors.Gray, OnEmptyColorChanged));
        public Color EmptyColor { get { return (Color)GetValue(EmptyColorProperty); } set { SetValue(EmptyColorProperty, value); } }
        public static void OnEmptyColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = o as RateStarControl;
            if (ctrl != null)
                ctrl._UpdateStars();
        }

        // full color
        public static readonly DependencyProperty FullColorProperty = DependencyProperty.Register("FullColor", typeof(Color), typeof(RateStarControl), new PropertyMetadata(Colors.Red, OnFullColorChanged));
        public Color FullColor { get { return (Color)GetValue(FullColorProperty); } set { SetValue(FullColorProperty, value); } }
        public static void OnFullColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = o as RateStarControl;
            if (ctrl != null)
                ctrl._UpdateStars();
        }

        // star control margin
        public static readonly DependencyProperty StarMarginProperty = DependencyProperty.Register("StarMargin", typeof(Thickness), typeof(RateStarControl), new PropertyMetadata(OnStarMarginChanged));
        public Thickness StarMargin { get { return (Thickness)GetValue(StarMarginProperty); } set { SetValue(StarMarginProperty, value); } }
        public static void OnStarMarginChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = o as RateStarControl;
            if (ctrl != null)
                ctrl._UpdateStars();
        }

        // star image
        public static readonly DependencyProperty StarImageProperty = DependencyProperty.Register("StarImage", typeof(ImageSource), typeof(RateStarControl), new PropertyMetadata(OnStarImageChanged));
        public ImageSource StarImage { get { return (ImageSource)GetValue(StarImageProperty); } set { SetValue(StarImageProperty, value); } }
        public static void OnStarImageChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = o as RateStarControl;
            if (ctrl != null)
                ctrl._UpdateStars();
        }

    }
}
