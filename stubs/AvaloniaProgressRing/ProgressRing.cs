// Stand-in for the AvaloniaProgressRing package (not served here): the ProgressRing control the views
// name, drawn as an arc in the Foreground brush that turns once a second while IsActive is set.
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace AvaloniaProgressRing
{
    public class ProgressRing : TemplatedControl
    {
        public static readonly StyledProperty<bool> IsActiveProperty =
            AvaloniaProperty.Register<ProgressRing, bool>(nameof(IsActive), true);

        static ProgressRing()
        {
            AffectsRender<ProgressRing>(IsActiveProperty, ForegroundProperty);
        }

        public bool IsActive
        {
            get => GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public override void Render(DrawingContext context)
        {
            if (!IsActive)
                return;

            var thickness = Math.Min(Bounds.Width, Bounds.Height) / 10;
            var radius = Math.Min(Bounds.Width, Bounds.Height) / 2 - thickness;
            var center = new Point(Bounds.Width / 2, Bounds.Height / 2);
            var start = DateTime.Now.TimeOfDay.TotalSeconds % 1 * 2 * Math.PI;

            var arc = new StreamGeometry();
            using (var figure = arc.Open())
            {
                figure.BeginFigure(center + new Point(Math.Cos(start), Math.Sin(start)) * radius, false);
                figure.ArcTo(center + new Point(Math.Cos(start + 4.5), Math.Sin(start + 4.5)) * radius,
                    new Size(radius, radius), 0, true, SweepDirection.Clockwise);
                figure.EndFigure(false);
            }

            context.DrawGeometry(null, new Pen(Foreground, thickness, lineCap: PenLineCap.Round), arc);
            // Drawn again on the next frame for as long as the ring is active.
            TopLevel.GetTopLevel(this)?.RequestAnimationFrame(_ => InvalidateVisual());
        }
    }
}
