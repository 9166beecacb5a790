/*
 * Fills the StatusBulb shape with one of two brushes according to a two-valued status. The status
 * and both brushes are dependency properties, and each change callback calls SetStatusBulb, so the
 * fill follows a change to any of the three. SetStatusBulb looks the current status up in a
 * read-only map of brush getters and calls the getter it finds. The constructor builds that map
 * before InitializeComponent because every property callback reads it.
 */
namespace TordeNia.Widget.Launcher
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for StatusLight.xaml
    /// </summary>
    public partial class StatusLight : UserControl
    {
        /// <summary>
        /// Shared by all instances as the metadata default until a caller sets its own brush.
        /// </summary>
        private static readonly Brush DefaultGoodBrush = new SolidColorBrush(Colors.GreenYellow);

        private static readonly Brush DefaultBadBrush = new SolidColorBrush(Colors.Red);

        /// <summary>
        /// Values are getters rather than brushes so each lookup reads the brush property's current
        /// value instead of the one present at construction.
        /// </summary>
        private readonly IReadOnlyDictionary<Status, Func<Brush>> _bulbMap;

        public enum Status
        {
            Good,

            Bad
        }

        public StatusLight()
        {
            var statusMap = new Dictionary<Status, Func<Brush>>();
            statusMap.Add(Status.Good, () => GoodStatusColorBrush);
            statusMap.Add(Status.Bad, () => BadStatusColorBrush);
            // This prevent changes by users.
            // We want to prevent changes by callers as well but we can live with just
            // users as we are encapsulated.
            _bulbMap = new ReadOnlyDictionary<Status, Func<Brush>>(statusMap);
            InitializeComponent();
            // Default values do not raise change callbacks, so without this call the bulb would
            // stay unfilled until some property changed.
            SetStatusBulb();
        }

        /// <summary>
        /// Defaults to Bad, so a new control shows the bad brush (red unless overridden) until
        /// LightStatus is set.
        /// </summary>
        public static readonly DependencyProperty LightStatusProperty =
            DependencyProperty.Register(nameof(LightStatus), typeof(Status), typeof(StatusLight),
                new PropertyMetadata(Status.Bad, OnStatusChanged));

        public Status LightStatus
        {
            get => (Status)GetValue(LightStatusProperty);
            set => SetValue(LightStatusProperty, value);
        }

        public static readonly DependencyProperty GoodColorBrushProperty =
            DependencyProperty.Register(nameof(GoodStatusColorBrush), typeof(Brush), typeof(StatusLight),
                new PropertyMetadata(DefaultGoodBrush, OnGoodColorBrushChanged));

        public Brush GoodStatusColorBrush
        {
            get => (Brush)GetValue(GoodColorBrushProperty);
            set => SetValue(GoodColorBrushProperty, value);
        }

        private static void OnGoodColorBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StatusLight)d).SetStatusBulb();
        }

        public static readonly DependencyProperty BadStatusColorBrushProperty =
            DependencyProperty.Register(nameof(BadStatusColorBrush), typeof(Brush), typeof(StatusLight),
                new PropertyMetadata(DefaultBadBrush, OnBadColorBrushChanged));

        public Brush BadStatusColorBrush
        {
            get => (Brush)GetValue(BadStatusColorBrushProperty);
            set => SetValue(BadStatusColorBrushProperty, value);
        }

        private static void OnBadColorBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StatusLight)d).SetStatusBulb();
        }

        private static void OnStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StatusLight)d).SetStatusBulb();
        }

        private void SetStatusBulb()
        {
            // A Status value outside Good and Bad, such as a cast integer, is not in the map and
            // makes the indexer throw KeyNotFoundException.
            StatusBulb.Fill = _bulbMap[LightStatus]();
        }
    }
}
